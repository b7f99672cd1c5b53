// Stand-in for Monocle, Celeste's engine: plain scenes, entities with a box around their position, and the engine's clock.
using System.Collections;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Engine { public static float TimeRate = 1f, DeltaTime = 1f / 60f, FreezeTimer; public static bool DashAssistFreeze; public static Scene Scene; }
public static class Ease { public delegate float Easer(float t); public static readonly Easer QuadOut = t => t * (2 - t); }
public class SwapImmediately(IEnumerator inner) { public IEnumerator Inner = inner; }
public class StateMachine { public int State; }
public class Sprite { public Vector2 Scale = Vector2.One; }
public class Component { public Entity Entity; }
public class Tracker(Scene scene) { public List<Component> GetComponents<T>() where T : Component => scene.Entities.SelectMany(e => e.Components).Where(c => c is T).ToList(); }
public class VirtualButton { public bool Check, Pressed; }
public class VirtualIntegerAxis { public int Value; public static implicit operator float(VirtualIntegerAxis axis) => axis.Value; }

public class Scene
{
    public readonly List<Entity> Entities = new();
    /// <summary>
    /// Builds a new tracker on each read that scans every entity, while Monocle's tracker only
    /// holds types registered for tracking.
    /// </summary>
    public Tracker Tracker => new(this);
    /// <summary>
    /// Adds the entity at once, where Monocle's scene queues it until its entity list next updates.
    /// </summary>
    public void Add(Entity entity) { Entities.Add(entity); entity.Scene = this; }
}

public class Entity(Vector2 position, float width, float height)
{
    public Vector2 Position = position;
    public float Width = width, Height = height;
    public Scene Scene;
    public readonly List<Component> Components = new();
    public Vector2 Center => Position - Vector2.UnitY * Height / 2;
    public void Add(Component component) { Components.Add(component); component.Entity = this; }
    public bool Collides(Entity other, Vector2 at) => other != this && Math.Abs(at.X - other.Position.X) * 2 < Width + other.Width && at.Y - Height < other.Position.Y && other.Position.Y - other.Height < at.Y;
    public T CollideFirst<T>(Vector2 at) where T : Entity => Scene.Entities.OfType<T>().FirstOrDefault(e => Collides(e, at));
    public bool CollideCheck<T>(Vector2 at) where T : Entity => CollideFirst<T>(at) != null;
}
