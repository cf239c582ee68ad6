// Stand-in for the engine's and the game's plain components: Coroutine (with waits and nested
// routines), Alarm, Wiggler, TimeRateModifier, PlayerCollider, DashListener and the light, bloom
// and reflection components (which draw nothing).
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class Coroutine : Component
    {
        public bool Finished { get; private set; }
        public bool RemoveOnComplete = true;

        private readonly Stack<IEnumerator> enumerators = new Stack<IEnumerator>();
        private float waitTimer;

        public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false)
        {
            enumerators.Push(functionCall);
            RemoveOnComplete = removeOnComplete;
        }

        public Coroutine(bool removeOnComplete = true) : base(false, false)
        {
            RemoveOnComplete = removeOnComplete;
        }

        public override void Update()
        {
            if (waitTimer > 0f)
            {
                waitTimer -= Engine.DeltaTime;
                return;
            }
            while (enumerators.Count > 0)
            {
                IEnumerator now = enumerators.Peek();
                if (now.MoveNext())
                {
                    if (now.Current is IEnumerator nested)
                    {
                        enumerators.Push(nested);
                        continue;
                    }
                    if (now.Current is float seconds)
                        waitTimer = seconds;
                    else if (now.Current is int whole)
                        waitTimer = whole;
                    return;
                }
                enumerators.Pop();
            }
            Finished = true;
            Active = false;
            if (RemoveOnComplete)
                RemoveSelf();
        }

        public void Replace(IEnumerator functionCall)
        {
            Active = true;
            Finished = false;
            waitTimer = 0f;
            enumerators.Clear();
            enumerators.Push(functionCall);
        }
    }

    public class Alarm : Component
    {
        public enum AlarmMode { Persist, Oneshot, Looping }

        public AlarmMode Mode;
        public float Duration;
        public float TimeLeft;
        public Action OnComplete;

        private Alarm(AlarmMode mode, Action onComplete, float duration) : base(false, false)
        {
            Mode = mode;
            OnComplete = onComplete;
            Duration = duration;
        }

        public static Alarm Create(AlarmMode mode, Action onComplete, float duration = 1f, bool start = false)
        {
            Alarm alarm = new Alarm(mode, onComplete, duration);
            if (start)
                alarm.Start();
            return alarm;
        }

        public void Start()
        {
            Active = true;
            TimeLeft = Duration;
        }

        public override void Update()
        {
            TimeLeft -= Engine.DeltaTime;
            if (TimeLeft > 0f)
                return;
            OnComplete?.Invoke();
            if (Mode == AlarmMode.Looping)
                Start();
            else
                Active = false;
            if (Mode == AlarmMode.Oneshot)
                RemoveSelf();
        }
    }

    /// <summary>A damped sine from 1 to 0 over its duration, handed to a callback each frame.</summary>
    public class Wiggler : Component
    {
        public float Value { get; private set; }

        private float duration;
        private float frequency;
        private float timer;
        private Action<float> onChange;

        private Wiggler() : base(false, false) { }

        /// <summary>
        /// removeSelfOnFinish is ignored in this stub, so the wiggler only goes inactive when it
        /// ends; in Monocle, true makes it remove itself from its entity when it finishes.
        /// </summary>
        public static Wiggler Create(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false)
        {
            Wiggler wiggler = new Wiggler { duration = duration, frequency = frequency, onChange = onChange };
            if (start)
                wiggler.Start();
            return wiggler;
        }

        public void Start()
        {
            timer = 0f;
            Active = true;
        }

        public void Stop()
        {
            Active = false;
            Value = 0f;
            onChange?.Invoke(0f);
        }

        public override void Update()
        {
            timer += Engine.DeltaTime;
            if (timer >= duration)
            {
                Stop();
                return;
            }
            Value = (float)Math.Sin(timer * frequency * MathHelper.TwoPi) * (1f - timer / duration);
            onChange?.Invoke(Value);
        }
    }

    public class VertexLight : Component
    {
        public Vector2 Position;
        public Color Color = Color.White;
        public float Alpha = 1f;
        public float StartRadius;
        public float EndRadius;

        public VertexLight() : base(true, true) { }

        public VertexLight(Color color, float alpha, int startFade, int endFade) : this()
        {
            Color = color;
            Alpha = alpha;
            StartRadius = startFade;
            EndRadius = endFade;
        }
    }
}

namespace Celeste
{
    using Monocle;

    public class BloomPoint : Component
    {
        public Vector2 Position;
        public float Alpha;
        public float Radius;

        public BloomPoint(float alpha, float radius) : this(Vector2.Zero, alpha, radius) { }

        public BloomPoint(Vector2 position, float alpha, float radius) : base(false, true)
        {
            Position = position;
            Alpha = alpha;
            Radius = radius;
        }
    }

    public class MirrorReflection : Component
    {
        public MirrorReflection() : base(false, false) { }
    }

    /// <summary>Called by the player's Update with the player when they overlap its entity.</summary>
    public class PlayerCollider : Component
    {
        public Action<Player> OnCollide;
        public Collider Collider;

        public PlayerCollider(Action<Player> onCollide, Collider collider = null) : base(false, false)
        {
            OnCollide = onCollide;
            Collider = collider;
        }

        internal bool Check(Player player)
        {
            if (!player.Collidable || !Entity.Collidable)
                return false;
            Collider own = Collider ?? Entity.Collider;
            if (own == null || player.Collider == null)
                return false;
            if (own.Entity != Entity)
                own.Added(Entity);
            bool hit = own.Collide(player.Collider);
            if (hit)
                OnCollide?.Invoke(player);
            return hit;
        }
    }

    /// <summary>Told the direction of each dash the player starts.</summary>
    public class DashListener : Component
    {
        public Action<Vector2> OnDash;

        public DashListener() : base(false, false) { }
    }
}

namespace Celeste.Mod.Entities
{
    using Monocle;

    /// <summary>Multiplies the frame's DeltaTime by Multiplier while enabled and in the scene.</summary>
    public class TimeRateModifier : Component
    {
        public float Multiplier;
        public bool Enabled;

        public TimeRateModifier(float multiplier, bool enabled = true) : base(false, false)
        {
            Multiplier = multiplier;
            Enabled = enabled;
        }
    }
}
