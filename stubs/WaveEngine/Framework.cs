// Stand-in for the engine's scene framework: entities, components, behaviors, scenes and the game
// loop. It draws nothing; it keeps the entity tree and runs the update lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Common;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Processors;
using WaveEngine.Framework.Services;

namespace WaveEngine.Common
{
    public interface IApplication
    {
        int Width { get; }

        int Height { get; }
    }
}

namespace WaveEngine.Framework
{
    /// <summary>Marks a component field that is filled with the owner's component of that type.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredComponentAttribute : Attribute
    {
    }

    public abstract class Component
    {
        public Entity Owner { get; internal set; }

        internal bool IsAttached { get; private set; }

        protected virtual void ResolveDependencies()
        {
        }

        protected virtual void Initialize()
        {
        }

        internal void Attach()
        {
            if (!this.IsAttached)
            {
                this.IsAttached = true;
                ComponentInitializer.FillRequiredComponents(this);
                this.ResolveDependencies();
                this.Initialize();
            }
        }
    }

    public abstract class Behavior : Component
    {
        protected abstract void Update(TimeSpan gameTime);

        internal void RunUpdate(TimeSpan gameTime) => this.Update(gameTime);
    }

    /// <summary>A component that draws; the stand-in only keeps its visibility.</summary>
    public abstract class Drawable : Component
    {
        public bool IsVisible { get; set; } = true;
    }

    public abstract class SceneBehavior
    {
        public enum Order
        {
            PreUpdate,
            PostUpdate,
        }

        public Scene Scene { get; internal set; }

        internal Order UpdateOrder { get; set; }

        protected virtual void ResolveDependencies()
        {
        }

        protected abstract void Update(TimeSpan gameTime);

        internal void Attach() => this.ResolveDependencies();

        internal void RunUpdate(TimeSpan gameTime) => this.Update(gameTime);
    }

    /// <summary>Base of the helper classes that build an entity (UI controls).</summary>
    public abstract class BaseDecorator
    {
        public Entity Entity { get; protected set; }
    }

    public class Entity
    {
        private readonly List<Component> components = new List<Component>();
        private readonly List<Entity> children = new List<Entity>();

        public Entity()
            : this(null)
        {
        }

        public Entity(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        public string Tag { get; set; }

        public bool IsActive { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        public Entity Parent { get; private set; }

        public IEnumerable<Entity> ChildEntities => this.children;

        public IEnumerable<Component> Components => this.components;

        /// <summary>The scene holding this entity, once it has been added to one.</summary>
        public Scene Scene { get; internal set; }

        public Entity AddComponent(Component component)
        {
            component.Owner = this;
            this.components.Add(component);
            if (this.Scene != null)
            {
                component.Attach();
            }

            return this;
        }

        public Entity AddChild(Entity child)
        {
            child.Parent = this;
            this.children.Add(child);
            if (this.Scene != null)
            {
                this.Scene.EntityManager.Attach(child);
            }

            return this;
        }

        public T FindComponent<T>(bool recursive = false)
            where T : class
        {
            var found = this.components.OfType<T>().FirstOrDefault();
            if (found == null && recursive)
            {
                found = this.children.Select(c => c.FindComponent<T>(true)).FirstOrDefault(c => c != null);
            }

            return found;
        }

        /// <summary>This entity and every descendant, parents first.</summary>
        internal IEnumerable<Entity> SelfAndDescendants()
        {
            yield return this;
            foreach (var descendant in this.children.SelectMany(c => c.SelfAndDescendants()))
            {
                yield return descendant;
            }
        }
    }

    public class EntityManager
    {
        private readonly List<Entity> entities = new List<Entity>();
        private readonly Scene scene;

        internal EntityManager(Scene scene)
        {
            this.scene = scene;
        }

        public IEnumerable<Entity> AllEntities => this.entities.SelectMany(e => e.SelfAndDescendants()).ToList();

        public void Add(Entity entity)
        {
            this.entities.Add(entity);
            this.Attach(entity);
        }

        public void Add(Camera camera) => this.Add(camera.Entity);

        public void Add(BaseDecorator decorator) => this.Add(decorator.Entity);

        public Entity Find(string name) => this.AllEntities.FirstOrDefault(e => e.Name == name);

        /// <summary>Places the entity tree in the scene and starts its components.</summary>
        internal void Attach(Entity entity)
        {
            foreach (var item in entity.SelfAndDescendants())
            {
                item.Scene = this.scene;
                foreach (var component in item.Components.ToList())
                {
                    component.Attach();
                    if (component is Camera camera)
                    {
                        this.scene.RenderManager.AddCamera(camera);
                    }
                }
            }
        }
    }

    public abstract class Scene
    {
        private readonly List<SceneBehavior> sceneBehaviors = new List<SceneBehavior>();

        protected Scene()
        {
            this.EntityManager = new EntityManager(this);
            this.Assets = new AssetsContainer();
            this.RenderManager = new RenderManager();
            this.VirtualScreenManager = new VirtualScreenManager();
        }

        public EntityManager EntityManager { get; private set; }

        public AssetsContainer Assets { get; private set; }

        public RenderManager RenderManager { get; private set; }

        public VirtualScreenManager VirtualScreenManager { get; private set; }

        public bool IsVisible { get; set; } = true;

        public void AddSceneBehavior(SceneBehavior behavior, SceneBehavior.Order order)
        {
            behavior.Scene = this;
            behavior.UpdateOrder = order;
            this.sceneBehaviors.Add(behavior);
            behavior.Attach();
        }

        protected abstract void CreateScene();

        protected virtual void Start()
        {
        }

        protected virtual void End()
        {
        }

        internal void RunCreateScene() => this.CreateScene();

        internal void RunStart() => this.Start();

        internal void RunEnd() => this.End();

        internal void Update(TimeSpan gameTime)
        {
            foreach (var behavior in this.sceneBehaviors.Where(b => b.UpdateOrder == SceneBehavior.Order.PreUpdate).ToList())
            {
                behavior.RunUpdate(gameTime);
            }

            var active = this.EntityManager.AllEntities.Where(e => e.SelfAndAncestorsActive());
            foreach (var behavior in active.SelectMany(e => e.Components.OfType<Behavior>()).ToList())
            {
                behavior.RunUpdate(gameTime);
            }

            foreach (var behavior in this.sceneBehaviors.Where(b => b.UpdateOrder == SceneBehavior.Order.PostUpdate).ToList())
            {
                behavior.RunUpdate(gameTime);
            }
        }

        /// <summary>Nothing is rendered: a camera with a render target only clears it to its background.</summary>
        internal void Draw(TimeSpan gameTime)
        {
            if (this.IsVisible)
            {
                foreach (var camera in this.RenderManager.Cameras.Where(c => c.RenderTarget != null))
                {
                    camera.RenderTarget.Clear(camera.BackgroundColor);
                }
            }
        }
    }

    internal static class EntityExtensions
    {
        internal static bool SelfAndAncestorsActive(this Entity entity)
        {
            for (var e = entity; e != null; e = e.Parent)
            {
                if (!e.IsActive)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public class Game
    {
        public bool HasExited { get; private set; }

        public bool IsActive { get; private set; } = true;

        public virtual void Initialize(IApplication application)
        {
            WaveServices.Initialize(application);
        }

        public void UpdateFrame(TimeSpan elapsedTime)
        {
            WaveServices.SoundPlayer.Update(elapsedTime);
            WaveServices.ScreenContextManager.Update(elapsedTime);
        }

        public void DrawFrame(TimeSpan elapsedTime)
        {
            WaveServices.ScreenContextManager.CurrentContext?.Draw(elapsedTime);
        }

        public void OnActivated() => this.IsActive = true;

        public void OnDeactivated() => this.IsActive = false;
    }
}

namespace WaveEngine.Framework.Services
{
    using WaveEngine.Framework;

    public class ScreenContext
    {
        private readonly List<Scene> scenes;

        public ScreenContext(params Scene[] scenes)
        {
            this.scenes = scenes.ToList();
        }

        public int Count => this.scenes.Count;

        public Scene this[int index] => this.scenes[index];

        internal IEnumerable<Scene> Scenes => this.scenes;

        public T FindScene<T>()
            where T : Scene => this.scenes.OfType<T>().FirstOrDefault();

        public void Draw(TimeSpan gameTime)
        {
            foreach (var scene in this.scenes)
            {
                scene.Draw(gameTime);
            }
        }
    }
}

namespace WaveEngine.Framework.Processors
{
    using System.Reflection;

    /// <summary>Fills a component's [RequiredComponent] fields from its owner entity.</summary>
    internal static class ComponentInitializer
    {
        internal static void FillRequiredComponents(Component component)
        {
            var fields = component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(RequiredComponentAttribute), true));
            foreach (var field in fields)
            {
                var value = component.Owner.Components.FirstOrDefault(c => field.FieldType.IsInstanceOfType(c));
                if (value == null)
                {
                    throw new InvalidOperationException($"{component.GetType().Name} requires a {field.FieldType.Name} on its entity.");
                }

                field.SetValue(component, value);
            }
        }
    }
}
