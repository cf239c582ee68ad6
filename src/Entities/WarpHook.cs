/*
 * A placed map entity with a 16×16 hitbox centered on its position and a chain of nodes. As shown,
 * it only adds glow and draws the chain, with no behaviour on touch. Bloom points sit at the
 * position and at every node. Render draws a layered glowing line from the position through each
 * node in order, then two circles at the position.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.WeaponryAPI;
using Celeste.Mod.WeaponryAPI.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.MelbeRel.Entities;

[CustomEntity("MelbeRel/warpHook")]
public class WarpHook : Entity
{
    private Vector2[] nodes;

    public WarpHook(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        base.Collider = new Hitbox(16f, 16f, -8f, -8f);
        // Nodes are in level coordinates, so each bloom point takes node - Position to be relative
        // to the entity.
        nodes = data.NodesOffset(offset);
        Add(new BloomPoint(1f, 20f));
        for (int i = 0; i < nodes.Length; i++)
        {
            Vector2 node = nodes[i];
            Add(new BloomPoint(node - Position, 1f, 20f));
        }
    }

    public override void Render()
    {
        base.Render();
        for (int i = 0; i < nodes.Length; i++)
        {
            Vector2 node = nodes[i];
            // The first segment starts at the hook; later ones join consecutive nodes, and each
            // node gets a small circle.
            if (i == 0)
            {
                Draw.Line(Position, node, Color.Orange * 0.8f, 2f);
                Draw.Line(Position, node, Color.LightGoldenrodYellow * 0.8f, 2f);
                Draw.Line(Position, node, Color.Orange * 0.5f, 5f);
                Draw.Line(Position, node, Color.LightGoldenrodYellow);
            }
            else
            {
                Draw.Line(nodes[i - 1], node, Color.Orange * 0.8f, 2f);
                Draw.Line(nodes[i - 1], node, Color.LightGoldenrodYellow * 0.8f, 2f);
                Draw.Line(nodes[i - 1], node, Color.Orange * 0.5f, 5f);
                Draw.Line(nodes[i - 1], node, Color.LightGoldenrodYellow);
            }
            Draw.Circle(node, 1f, Color.LightGoldenrodYellow, 4f, 10);
        }
        Draw.Circle(Position, 10f, Color.Orange * 0.2f, 4f, 10);
        Draw.Circle(Position, 4f, Color.White, 4f, 10);
    }
}
