using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.MelbeRel.Entities;

/// <summary>
/// Solid block sized by the placement. A dash into it sends it along the dash direction at 240 px/s
/// until another solid stops it; then it waits for the next dash.
/// </summary>
[CustomEntity("MelbeRel/crushMoveBlock_Ver4")]
public class CrushMoveBlock_Ver4 : Solid
{
    private Vector2 direction;
    private bool moving;

    public CrushMoveBlock_Ver4(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
        OnDashCollide = OnDashed;
    }

    private DashCollisionResults OnDashed(Player player, Vector2 dashDirection)
    {
        if (!moving)
        {
            direction = dashDirection;
            moving = true;
        }
        return DashCollisionResults.NormalCollision;
    }

    public override void Update()
    {
        base.Update();
        if (moving)
        {
            bool stoppedH = MoveHCollideSolids(direction.X * 240f * Engine.DeltaTime, false);
            bool stoppedV = MoveVCollideSolids(direction.Y * 240f * Engine.DeltaTime, false);
            if (stoppedH || stoppedV)
                moving = false;
        }
    }
}
