/*
 * A gamepad-driven first-person camera. Each Update reads player one's pad. The right stick turns
 * the yaw and pitch angles, and the left stick moves the position in the horizontal plane, turned
 * by the yaw. UpdateViewMatrix rebuilds the target, the up vector and the view matrix from the two
 * angles and the position. ICamera exposes that view together with a projection taken from a lens
 * fixed at construction. View holds no real matrix until Initialize has run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Interfaces;
using Microsoft.Xna.Framework.Input;

namespace NothingEngine.Cameras
{
    public class FirstPersonCamera: GameBaseComponent, ICamera
    {
        private Vector3 CameraRotatedUpVector;
        private Vector3 CameraTarget;
        private float LeftRightRotation;
        private float UpDownRotation;
        private Vector3 CameraPostion;
        private Matrix ViewMatrix;
        private StandardLens TheLens;
        
        public FirstPersonCamera(string Id)
            : base(Id)
        {
            // The projection comes only from this lens and nothing here changes it afterwards.
            TheLens = new StandardLens(0.5f, 100f);
        }
        #region Implementation of ICamera
        public override void Initialize()
        {
            LeftRightRotation = 0.0f;
            UpDownRotation = 0.0f;
            CameraPostion = new Vector3(1.0f, 1.0f, 10.0f);
            UpdateViewMatrix();
            base.Initialize();
        }

        private void UpdateViewMatrix()
        {
            // Pitch about X is applied before yaw about Y, so looking up or down tilts around the
            // camera's own side axis at whatever heading it faces. With both angles at 0 the
            // target direction stays (0,0,-1).
            Matrix CameraRotation = Matrix.CreateRotationX(UpDownRotation) * Matrix.CreateRotationY(LeftRightRotation);
            Vector3 CameraOriginalTarget = new Vector3(0, 0, -1);
            Vector3 CameraOriginalUpVector = new Vector3(0, 1, 0);
            Vector3 CameraRotatedTarget = Vector3.Transform(CameraOriginalTarget, CameraRotation);


            // The target is kept exactly one unit ahead of the position, because rotation
            // preserves the length of the unit vector (0,0,-1).
            CameraTarget = CameraPostion + CameraRotatedTarget;

            CameraRotatedUpVector = Vector3.Transform(CameraOriginalUpVector, CameraRotation);

            ViewMatrix = Matrix.CreateLookAt(CameraPostion, CameraTarget, CameraRotatedUpVector);
            
        }

        public override void Update(GameTime gameTime)
        {
            GamePadState InputState;
            InputState = GamePad.GetState(PlayerIndex.One);
            const float rotationSpeed = 0.05f;
            // Stick axes run from -1 to 1, so a full push turns at most 0.05 radians per update. X
            // = 1 lowers the yaw, which swings the view toward +X. The angles are never clamped or
            // wrapped.
            LeftRightRotation -= rotationSpeed * InputState.ThumbSticks.Right.X;
            UpDownRotation -= rotationSpeed * InputState.ThumbSticks.Right.Y;
            UpdateViewMatrix();
            // Y is negated because forward is -Z: stick fully up (Y = 1) gives (0,0,-1).
            MoveCamera(new Vector3(InputState.ThumbSticks.Left.X, 0,-InputState.ThumbSticks.Left.Y));
            base.Update(gameTime);
        }

        private void MoveCamera(Vector3 vectortoadd)
        {
            const float MoveScaleFactor = 0.5f;
            // Only the yaw is used, so movement keeps the camera's height whatever the pitch. With
            // yaw 0 and the stick fully up, the camera moves 0.5 units along -Z per update.
            Matrix RotationMatrix = Matrix.CreateRotationY(LeftRightRotation);
            Vector3 MoveVector = Vector3.Transform(vectortoadd, RotationMatrix);
            CameraPostion += MoveScaleFactor*MoveVector;
            UpdateViewMatrix();
        }
        public Vector3 Up
        {
            get { return  CameraRotatedUpVector; }
        }

        public Vector3 Target
        {
            get { return CameraTarget; }
        }

        Matrix ICamera.View
        {
            get
            {
                return ViewMatrix;
            }
        }

        Matrix ICamera.Projection
        {
            get
            {
                return TheLens.ProjectionMatrix;
            }
        }

        public Vector3 Forward
        {
            // This equals the rotated (0,0,-1), so it is a unit vector.
            get { return CameraTarget - CameraPostion; }
        } 
        #endregion
    }
}
