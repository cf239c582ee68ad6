// Stand-in for the engine's scene graph (Monocle): Scene, Entity, Component, their lists, the
// Tracker and the tag bits. Adds and removes take effect at the end of a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class Scene
    {
        public EntityList Entities { get; }
        public Tracker Tracker { get; }
        public float TimeActive;

        public Scene()
        {
            Entities = new EntityList(this);
            Tracker = new Tracker(this);
        }

        /// <summary>
        /// Empty here, while Monocle's BeforeUpdate advances TimeActive and applies pending adds
        /// and removes; this stub does the first in Update and the second in AfterUpdate.
        /// </summary>
        public virtual void BeforeUpdate() { }

        public virtual void Update()
        {
            TimeActive += Engine.DeltaTime;
            Entities.Update();
        }

        public virtual void AfterUpdate() => Entities.UpdateLists();

        public void Add(Entity entity) => Entities.Add(entity);

        public void Remove(Entity entity) => Entities.Remove(entity);

        public bool OnInterval(float interval)
        {
            return (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);
        }
    }

    public class EntityList : IEnumerable<Entity>
    {
        private readonly Scene scene;
        private readonly List<Entity> entities = new List<Entity>();
        private readonly List<Entity> toAdd = new List<Entity>();
        private readonly List<Entity> toRemove = new List<Entity>();

        internal EntityList(Scene scene) => this.scene = scene;

        public void Add(Entity entity)
        {
            if (!toAdd.Contains(entity) && !entities.Contains(entity))
                toAdd.Add(entity);
        }

        public void Remove(Entity entity)
        {
            if (!toRemove.Contains(entity) && (entities.Contains(entity) || toAdd.Contains(entity)))
                toRemove.Add(entity);
        }

        /// <summary>Applies the pending adds and removes; those made by Added/Removed run too.</summary>
        public void UpdateLists()
        {
            // Only Added runs for new entities; Monocle's EntityList also calls Awake on them once
            // the whole batch has been added.
            for (int pass = 0; pass < 100 && (toAdd.Count > 0 || toRemove.Count > 0); pass++)
            {
                Entity[] adding = toAdd.ToArray();
                toAdd.Clear();
                foreach (Entity entity in adding)
                {
                    entities.Add(entity);
                    entity.Added(scene);
                }
                Entity[] removing = toRemove.ToArray();
                toRemove.Clear();
                foreach (Entity entity in removing)
                {
                    if (entities.Remove(entity))
                        entity.Removed(scene);
                }
            }
        }

        public void Update()
        {
            foreach (Entity entity in entities.ToArray())
            {
                if (entity.Active && entity.Scene == scene)
                    entity.Update();
            }
        }

        public void Render()
        {
            foreach (Entity entity in entities.OrderByDescending(e => e.Depth).ToArray())
            {
                if (entity.Visible)
                    entity.Render();
            }
        }

        public bool Contains(Entity entity) => entities.Contains(entity) || toAdd.Contains(entity);

        public List<T> FindAll<T>() where T : Entity => entities.OfType<T>().ToList();

        public T FindFirst<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();

        public IEnumerator<Entity> GetEnumerator() => entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Finds the scene's entities by type (an "is T" test, subclasses included).</summary>
    public class Tracker
    {
        private readonly Scene scene;

        internal Tracker(Scene scene) => this.scene = scene;

        public T GetEntity<T>() where T : Entity => scene.Entities.FindFirst<T>();

        public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.Where(e => e is T).ToList();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackedAttribute : Attribute
    {
        public bool Inherited;

        public TrackedAttribute(bool inherited = false) => Inherited = inherited;
    }

    public class BitTag
    {
        private static int next;
        public readonly int Value;

        /// <summary>
        /// The name is ignored here; Monocle's BitTag stores it, gives each tag an ID and throws
        /// once 32 tags exist.
        /// </summary>
        public BitTag(string name)
        {
            Value = 1 << next++;
        }

        public static implicit operator int(BitTag tag) => tag.Value;
    }

    public class Component
    {
        public Entity Entity { get; private set; }
        public bool Active;
        public bool Visible;

        public Component(bool active, bool visible)
        {
            Active = active;
            Visible = visible;
        }

        public Scene Scene => Entity?.Scene;

        public virtual void Added(Entity entity) => Entity = entity;

        public virtual void Removed(Entity entity) => Entity = null;

        public virtual void Update() { }

        public virtual void Render() { }

        public void RemoveSelf() => Entity?.Remove(this);
    }

    public class Entity
    {
        public Vector2 Position;
        public Scene Scene { get; private set; }
        public bool Active = true;
        public bool Visible = true;
        public bool Collidable = true;
        public int Depth;
        public int Tag;

        private readonly List<Component> components = new List<Component>();
        private Collider collider;

        public Entity(Vector2 position) => Position = position;

        public Entity() : this(Vector2.Zero) { }

        public IReadOnlyList<Component> Components => components;

        public Collider Collider
        {
            get => collider;
            set
            {
                collider?.Removed();
                collider = value;
                collider?.Added(this);
            }
        }

        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public Vector2 Center => collider == null ? Position : Position + collider.Center;

        /// <summary>
        /// Only records the scene; Monocle's Entity.Added also passes the scene on to each
        /// component's EntityAdded.
        /// </summary>
        public virtual void Added(Scene scene)
        {
            Scene = scene;
        }

        public virtual void Removed(Scene scene)
        {
            Scene = null;
        }

        public virtual void Update()
        {
            foreach (Component component in components.ToArray())
            {
                if (component.Active && component.Entity == this)
                    component.Update();
            }
        }

        public virtual void Render()
        {
            foreach (Component component in components.ToArray())
            {
                if (component.Visible)
                    component.Render();
            }
        }

        public void Add(Component component)
        {
            components.Add(component);
            component.Added(this);
        }

        public void Add(params Component[] list)
        {
            foreach (Component component in list)
                Add(component);
        }

        public void Remove(Component component)
        {
            if (components.Remove(component))
                component.Removed(this);
        }

        public void RemoveSelf() => Scene?.Remove(this);

        public T SceneAs<T>() where T : Scene => Scene as T;

        public bool CollideCheck(Entity other) => Collide.Check(this, other);

        public bool CollideCheck(Entity other, Vector2 at)
        {
            Vector2 old = Position;
            Position = at;
            bool result = Collide.Check(this, other);
            Position = old;
            return result;
        }

        public bool CollideCheck<T>() where T : Entity => CollideFirst<T>() != null;

        public bool CollideCheck<T>(Vector2 at) where T : Entity => CollideFirst<T>(at) != null;

        public T CollideFirst<T>() where T : Entity
        {
            if (Scene == null)
                return null;
            foreach (Entity entity in Scene.Entities)
            {
                if (entity is T found && Collide.Check(this, entity))
                    return found;
            }
            return null;
        }

        public T CollideFirst<T>(Vector2 at) where T : Entity
        {
            Vector2 old = Position;
            Position = at;
            T result = CollideFirst<T>();
            Position = old;
            return result;
        }

        public bool CollidePoint(Vector2 point) => collider != null && collider.Collide(point);
    }

    public static class Collide
    {
        public static bool Check(Entity a, Entity b)
        {
            return a != b && a.Collidable && b.Collidable && a.Collider != null && b.Collider != null
                && a.Collider.Collide(b.Collider);
        }
    }
}
