/*
 * Keeps one camera per CameraTypes value and makes one of them the active camera. The constructor
 * registers a first-person camera, adds it to the game's components and activates the requested
 * type, so at construction only CameraTypes.FirstPerson is a valid choice. Changing Current
 * toggles Enabled on the old and new cameras and republishes the active one as the ICamera
 * service.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NothingEngine.Interfaces;
using NothingEngine.Cameras;

namespace NothingEngine.Managers
{
    public class CameraManager : GameBaseComponent
    {
        #region Fields

        Dictionary<CameraTypes, ICamera> cameras;
        ICamera currentcamera;

        #endregion Fields

        #region Constructors

        public CameraManager(string Id, CameraTypes camtype)
            : base(Id)
        {
            cameras = new Dictionary<CameraTypes, ICamera>();

            FirstPersonCamera firstperson = new FirstPersonCamera("firstpersoncamera");
            cameras.Add(CameraTypes.FirstPerson, firstperson);

            Game.Components.Add(firstperson);
            SetCurrentCamera(camtype);
        }

        #endregion Constructors

        #region Methods

        #region Properties

        public ICamera Current
        {
            get
            {
                return currentcamera;
            }
            set
            {
                // The previous camera is disabled and the new one enabled, so the old one stops
                // updating. Every camera must derive from GameBaseComponent, or these casts throw.
                if (currentcamera != null)
                    ((GameBaseComponent)currentcamera).Enabled = false;

                currentcamera = value;
                // Other code reaches the active camera by fetching the ICamera service, so each
                // switch publishes the new one here.
                Component.AddService<ICamera>(currentcamera);
                ((GameBaseComponent)currentcamera).Enabled = true;
            }
        }

        #endregion Properties

        public void SetCurrentCamera(CameraTypes camtype)
        {
            // Throws KeyNotFoundException for a type that has no registered camera.
            Current = cameras[camtype];
        }

        public ICamera GetCamera(CameraTypes camtype)
        {
            return cameras[camtype];
        }

        public void SetCamera(CameraTypes camtype, ICamera camera)
        {
            // Only replaces the mapping. It neither adds the camera to Game.Components nor changes
            // Current, even when that type is the active one.
            cameras[camtype] = camera;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        #endregion Methods
    }
}
