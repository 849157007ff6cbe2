/*
 * Registers itself as a game component and service, then uses reflection to build a name-to-type
 * table of emitter classes and creates emitters by name through a matching constructor. Each frame
 * Update either calls every emitter's Update itself or, when a ThreadManager was given, leaves
 * that to the threads registered at spawn time. Either way it checks each emitter's end time.
 * Removals are only queued by the public methods and are applied at the end of Update. BaseEmitter
 * turns a duration into an absolute end time on its first Update, and the engine's static sampler
 * and blend states are shared by all emitters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Reflection;
using NothingEngine.Objects;
using NothingEngine.Threading;

namespace NothingEngine.Particles
{
    public class ParticleEngine : DrawableGameBaseComponent
    {
        /// <summary>
        /// Constructs a new particle managment component.
        /// </summary>
        /// <param name="particleTypes">Array of system.types that represent various particle engine operators.</param>
        /// <param name="namespaces">Represents what namespace you want the particle engine to grab classes containing 'BaseEmitter'.
        /// This means that the class must contain Namespace.ClassName : BaseEmitter in its class under.  Must be equal to amount of indexes in particleTypes param</param>
        /// <param name="threadManager">If you want to use multithread helper functions, thats a threadmanager that must be spawned externaly, otherwise pass null.</param>
        public ParticleEngine(Type[] particleTypes, string[] namespaces, ThreadManager threadManager)
            : base("ParticleEngine")
        {
            Component.Game.Components.Add(this);
            Component.AddService<ParticleEngine>(this);
            this.threadManager = threadManager;
            // namespaces must have at least as many entries as particleTypes, because each index
            // pairs one namespace fragment with one type whose assembly is scanned.
            GenerateEmitters(particleTypes, namespaces);



            // The states are static, so only the first engine constructed creates them and later
            // instances reuse the same objects.
            if (ClampledState == null)
            {
                ClampledState = new SamplerState
                {
                    AddressU = TextureAddressMode.Clamp,
                    AddressV = TextureAddressMode.Clamp,
                    AddressW = TextureAddressMode.Clamp
                };
            }

            if (MaxAlphaBlendState == null)
            {
                // Color and alpha both use the Max function with One factors, so each channel
                // keeps the larger of the incoming and existing value, and overlapping particles
                // do not add up in brightness.
                MaxAlphaBlendState = new BlendState
                {
                    AlphaBlendFunction = BlendFunction.Max,
                    AlphaDestinationBlend = Blend.One,
                    AlphaSourceBlend = BlendState.AlphaBlend.AlphaSourceBlend,
                    BlendFactor = BlendState.AlphaBlend.BlendFactor,
                    ColorBlendFunction = BlendFunction.Max,
                    ColorDestinationBlend = Blend.One,
                    ColorSourceBlend = Blend.One,
                    ColorWriteChannels = BlendState.AlphaBlend.ColorWriteChannels,
                    ColorWriteChannels1 = BlendState.AlphaBlend.ColorWriteChannels1,
                    ColorWriteChannels2 = BlendState.AlphaBlend.ColorWriteChannels2,
                    ColorWriteChannels3 = BlendState.AlphaBlend.ColorWriteChannels3,
                    MultiSampleMask = BlendState.AlphaBlend.MultiSampleMask
                };
            }

        }

        protected virtual void GenerateEmitters(Type[] particleType, string[] namespaces)
        {
            // Keys are namespace fragments and values are types used only to reach their assembly;
            // a repeated fragment makes Dictionary.Add throw.
            Dictionary<string, Type> finder = new Dictionary<string, Type>();
            if (particleType != null)
            {
                for (int i = 0; i < particleType.Count(); i++)
                {
                    finder.Add(namespaces[i], particleType[i]);
                }
            }
            // The assembly holding ParticleEngine is always scanned under the fragment
            // "Particles", so passing "Particles" in namespaces throws a duplicate-key exception.
            finder.Add("Particles", typeof(ParticleEngine));
            foreach (KeyValuePair<string, Type> kvp in finder)
            {
                Type[] types = kvp.Value.Assembly.GetTypes();

                foreach (Type t in types)
                {
                    // The namespace test is a substring match, and BaseType equality registers
                    // only direct subclasses of BaseEmitter, not classes derived from another
                    // emitter.
                    if (t.Namespace != null && t.Namespace.Contains(kvp.Key) && t.BaseType == typeof(BaseEmitter))
                    {
                        // Emitters are keyed by simple class name, so two matching classes with
                        // the same name, or one type matched under two keys that scan the same
                        // assembly, make Add throw.
                        emitterDatabase.Add(t.Name, t);
                    }
                }
            }
        }

        public Dictionary<string, Type> EmitterDatabase
        {
            get
            {
                return emitterDatabase;
            }
        }

        /// <summary>
        /// Constructor types come from each argument's runtime type, so a null element throws
        /// before any lookup; use the overload with explicit types in that case.
        /// </summary>
        public BaseEmitter SpawnEmitter(string emitterName, object[] constructorParams)
        {
            List<Type> types = new List<Type>();
            foreach (object o in constructorParams)
            {
                types.Add(o.GetType());
            }
            return reflectEmitter(emitterName, types.ToArray(), constructorParams);
        }

        public BaseEmitter SpawnEmitter(string emitterName, Type[] constructorTypes, object[] constructorParams)
        {
            return reflectEmitter(emitterName, constructorTypes, constructorParams);
        }

        private BaseEmitter reflectEmitter(string emitterName, Type[] constructorTypes, object[] constructorParams)
        {

            // Any string argument equal to "game", in any case, is replaced by the Game instance
            // typed as Game; this writes into the caller's arrays.
            for (int i = 0; i < constructorParams.Count(); i++)
            {
                if (constructorParams[i].GetType() == typeof(string) && constructorParams[i].ToString().ToLower() == "game")
                {
                    constructorParams[i] = Game;
                    constructorTypes[i] = typeof(Game);
                }
            }

            // An unregistered name throws KeyNotFoundException; when no constructor fits,
            // GetConstructor returns null and the Invoke call fails.
            ConstructorInfo cInfo = emitterDatabase[emitterName].GetConstructor(constructorTypes);
            BaseEmitter returnObject = (BaseEmitter)cInfo.Invoke(constructorParams);

            // The returned thread id is kept in the emitter so Update can pass it to KillThread
            // when the emitter is removed.
            if (threadManager != null)
                returnObject.thread = threadManager.AddThread(returnObject.Update, 0, processorAffinity, false);
            emitters.Add(returnObject);
            return returnObject;
        }

        public BaseEmitter SpawnEmitter(string emitterName, double duration, object[] constructorParams)
        {
            BaseEmitter returnedEmitter = SpawnEmitter(emitterName, constructorParams);
            // Duration is set after construction and becomes an end time only on the emitter's
            // first Update.
            returnedEmitter.duration = duration;
            return returnedEmitter;
        }

        public BaseEmitter SpawnEmitter(string emitterName, double duration, Type[] constructorTypes, object[] constructorParams)
        {
            BaseEmitter returnedEmitter = SpawnEmitter(emitterName, constructorTypes, constructorParams);
            returnedEmitter.duration = duration;
            return returnedEmitter;
        }

        /// <summary>
        /// For emitters built by the caller; there is no check against adding the same emitter
        /// twice.
        /// </summary>
        public void AddEmitter(BaseEmitter emitter)
        {
            if (threadManager != null)
                emitter.thread = threadManager.AddThread(emitter.Update, 0, processorAffinity, false);
            emitters.Add(emitter);
        }

        /// <summary>
        /// Only queues the emitter; the index refers to the current list and is checked when the
        /// list is indexed.
        /// </summary>
        public void RemoveEmitter(int index)
        {
            emittersToRemove.Add(emitters[index]);

        }

        /// <summary>
        /// Every emitter with the matching ID is queued, not only the first.
        /// </summary>
        public void RemoveEmitter(string id)
        {
            foreach (BaseEmitter emitter in emitters)
            {
                if (emitter.objectID == id)
                {
                    emittersToRemove.Add(emitter);
                }
            }
        }

        public void ClearEmitters()
        {
            emittersToRemove.AddRange(emitters);
        }

        public void RenderFile(int emitterIndex, string file)
        {
            emitters[emitterIndex].SaveToFile(Game.GraphicsDevice, file);
        }


        /// <summary>
        /// Called explicitly by the owner rather than through the component's Draw, and emitters
        /// draw in the order they were added.
        /// </summary>
        public void DrawParticles(GameTime gameTime)
        {
            foreach (BaseEmitter emitter in emitters)
            {
                emitter.Draw(gameTime);
            }
        }

        public override void Update(GameTime gameTime)
        {

            // Removals go to emittersToRemove because the list cannot change while foreach walks
            // it.
            foreach (BaseEmitter emitter in emitters)
            {
                if (threadManager == null)
                    emitter.Update(gameTime);
                // An endTime of zero means no expiry. For example, duration 2000 with a first
                // Update at 5000 ms gives endTime 7000, and the emitter is queued on the first
                // frame whose total time is at least 7000.
                if (emitter.endTime > 0)
                {
                    if (gameTime.TotalGameTime.TotalMilliseconds >= emitter.endTime)
                    {
                        emittersToRemove.Add(emitter);
                    }
                }
            }

            foreach (BaseEmitter emitter in emittersToRemove)
            {
                // A thread id other than -1 means the emitter was registered with the thread
                // manager, whose thread is stopped before the list entry goes.
                if (emitter.thread != -1)
                    threadManager.KillThread(emitter.thread);
                emitters.Remove(emitter);
            }
            if (emittersToRemove.Count > 0)
                emittersToRemove.Clear();
            base.Update(gameTime);
        }

        /// <summary>
        /// Engine component object.
        /// </summary>
        private ThreadManager threadManager;
        public static SamplerState ClampledState;
        public static BlendState MaxAlphaBlendState;
        private List<BaseEmitter> emitters = new List<BaseEmitter>();
        private List<BaseEmitter> emittersToRemove = new List<BaseEmitter>();
        
        private Dictionary<string, Type> emitterDatabase = new Dictionary<string, Type>();
        private const int processorAffinity = 4;
    }
    public abstract class BaseEmitter : GameBase
    {
        /// <summary>
        /// Absolute game time in milliseconds at which the engine removes this emitter; zero means
        /// none is set.
        /// </summary>
        public double endTime;
        public double duration;
        /// <summary>
        /// Stays -1 unless the engine registered the emitter's Update with a thread manager.
        /// </summary>
        public int thread = -1;

        /// <summary>
        /// Constructs a new BaseEmitter object with the given position and velocity
        /// </summary>
        /// <param name="id">String ID of this emitter.</param>
        /// <param name="position">Starting position of the particle source.</param>
        /// <param name="velocity">Velocity of the particle source.</param>
        public BaseEmitter(string id, Vector3 position, Vector3 velocity = default(Vector3)) : base(id, position, velocity)
        {

        }

        /// <summary>
        /// Draws the emitter.
        /// </summary>
        /// <param name="gameTime">The current game time.</param>
        public abstract override void Draw(GameTime gameTime);

        /// <summary>
        /// An override that does not call this base method never gets an endTime, so its duration
        /// never ends it.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            if (endTime == 0 && duration > 0)
            {
                endTime = gameTime.TotalGameTime.TotalMilliseconds + duration;
            }
        }

        /// <summary>
        /// If this emitter requires other effects to be loaded to affect it, overload this method to load them up again therefore
        /// other effects dont tend to conflict one another.
        /// </summary>
        public virtual void ResetDevice()
        {
            // Puts back the viewport from the WidescreenViewport service and the shared clamp
            // sampler in slot 0, so settings changed by other effects do not affect this emitter.
            Component.Game.GraphicsDevice.Viewport = Component.GetService<WidescreenViewport>().Viewport;
            Component.Game.GraphicsDevice.SamplerStates[0] = ParticleEngine.ClampledState;
        }

        public void SaveToFile(GraphicsDevice graphics, string file)
        {
        }
    }
}
