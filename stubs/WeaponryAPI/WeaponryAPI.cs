// Replacement for the weapon mod MelbeRel builds on (WeaponryAPI): the weapon registry, the
// module whose SwitchWeapon binding puts the next registered weapon in the player's hands, the
// Weapon and Enemy base entities and the cursor with lock-on.
using System;
using System.Collections.Generic;
using Celeste.Mod.WeaponryAPI.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod.WeaponryAPI
{
    public class WeaponryAPIModuleSettings : EverestModuleSettings
    {
        [DefaultButtonBinding(Buttons.RightShoulder, Keys.E)]
        public ButtonBinding LeftClickAlternative { get; set; }

        [DefaultButtonBinding(Buttons.LeftShoulder, Keys.Q)]
        public ButtonBinding RightClickAlternative { get; set; }

        [DefaultButtonBinding(Buttons.Back, Keys.Tab)]
        public ButtonBinding SwitchWeapon { get; set; }
    }

    public class WeaponryAPIModule : EverestModule
    {
        public static WeaponryAPIModule Instance { get; private set; }

        public override Type SettingsType => typeof(WeaponryAPIModuleSettings);
        public static WeaponryAPIModuleSettings Settings => (WeaponryAPIModuleSettings)Instance._Settings;

        /// <summary>The index of the weapon in the player's hands, -1 for none.</summary>
        public int heldIndex = -1;
        public Weapon held;
        private WeaponWrapper heldWrapper;

        public WeaponryAPIModule()
        {
            Instance = this;
        }

        public override void Load()
        {
            On.Celeste.Celeste.Update += Celeste_Update;
        }

        public override void Unload()
        {
            On.Celeste.Celeste.Update -= Celeste_Update;
            WeaponRegistry.Weapons.Clear();
            held = null;
        }

        private void Celeste_Update(On.Celeste.Celeste.orig_Update orig, Celeste self, GameTime gameTime)
        {
            if (Settings.SwitchWeapon.Pressed && Engine.Scene is Level level && level.Tracker.GetEntity<Player>() is Player player)
                SwitchWeapon(level, player);
            orig(self, gameTime);
        }

        private void SwitchWeapon(Level level, Player player)
        {
            if (held != null)
            {
                held.OnChange();
                held.RemoveSelf();
                held = null;
            }
            heldIndex = heldIndex + 1 < WeaponRegistry.Weapons.Count ? heldIndex + 1 : -1;
            if (heldIndex < 0)
                return;
            heldWrapper = WeaponRegistry.Weapons[heldIndex];
            held = (Weapon)Activator.CreateInstance(heldWrapper.Type, new EntityData { Position = player.Position }, Vector2.Zero);
            level.Add(held);
        }

        public static WeaponWrapper HeldWrapper => Instance?.held?.Scene == null ? null : Instance.heldWrapper;
    }

    public class WeaponWrapper
    {
        public string Name;
        public Type Type;
        public Sprite weaponPreview;
        public readonly Dictionary<Type, Vector2> Lockons = new Dictionary<Type, Vector2>();

        /// <summary>The cursor snaps to entities of this type, at their position plus the offset.</summary>
        public void RegisterLockon(Type type, Vector2 offset) => Lockons[type] = offset;
    }

    public static class WeaponRegistry
    {
        public static readonly List<WeaponWrapper> Weapons = new List<WeaponWrapper>();

        public static WeaponWrapper New<T>(string name) where T : Weapon
        {
            WeaponWrapper wrapper = new WeaponWrapper { Name = name, Type = typeof(T) };
            Weapons.Add(wrapper);
            return wrapper;
        }
    }

    public class Weapon : Entity
    {
        public Weapon(Vector2 position) : base(position) { }

        /// <summary>Called when the weapon is put away for another.</summary>
        public virtual void OnChange() { }
    }

    public class Enemy : Entity
    {
        public enum Behaviour { none, aiPosition }

        public enum DamageType { Generic, Melee, Stab, Explosion }

        public float health = 100f;
        public float damageCooldown;
        public Behaviour behaviour;

        public Enemy(Vector2 position) : base(position) { }

        /// <summary>Ignored while the cooldown runs; else takes the health down and starts it.</summary>
        public void Damage(Entity source, float amount, DamageType type, float cooldown = 0.5f)
        {
            if (damageCooldown > 0f)
                return;
            health -= amount;
            damageCooldown = cooldown;
            if (health <= 0f)
                RemoveSelf();
        }

        public override void Update()
        {
            base.Update();
            if (damageCooldown > 0f)
                damageCooldown -= Engine.DeltaTime;
        }
    }
}

namespace Celeste.Mod.WeaponryAPI.Entities
{
    public static class Cursor
    {
        /// <summary>
        /// The mouse in level coordinates; within 12 px of an entity of a type the held weapon
        /// registered for lock-on, the nearest such entity's position plus its offset.
        /// </summary>
        public static Vector2 MousePosition
        {
            get
            {
                if (Engine.Scene is not Level level)
                    return MInput.Mouse.Position;
                Vector2 mouse = level.Camera.Position + MInput.Mouse.Position;
                WeaponWrapper held = WeaponryAPIModule.HeldWrapper;
                if (held == null)
                    return mouse;
                Vector2 result = mouse;
                float best = 12f;
                foreach (Entity entity in level.Entities)
                {
                    foreach (KeyValuePair<Type, Vector2> lockon in held.Lockons)
                    {
                        float distance = Vector2.Distance(entity.Position, mouse);
                        if (lockon.Key.IsInstanceOfType(entity) && distance <= best)
                        {
                            best = distance;
                            result = entity.Position + lockon.Value;
                        }
                    }
                }
                return result;
            }
        }
    }
}
