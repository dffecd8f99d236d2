using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Test
{
    /// <summary>
    /// Provides a gamepad camera operation. Mainly used for the debug purposes but as well can be used as a
    /// kind of replay camera.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class ControllerCameraMovement : MonoBehaviour
    {
        /// <summary>
        /// Gets or sets the sensitivity. It directly applies to the speed of the camera operation.
        /// </summary>
        public float sensitivity = 5f;
        
        /// <summary>
        /// Updates camera rotation and position via gamepad keys.
        /// </summary>
        public void Update()
        {
            // These named axes must exist in the project's input settings. GetAxis throws for
            // undefined names.
            float PitchAroundAxisX = Input.GetAxis("Axis 5");
            float PitchAroundAxisY = Input.GetAxis("Axis 4");
            float TranslateX = Input.GetAxis("Axis 3");
            
            float TranslateZ = Input.GetAxis("Axis 6");
            float TranslateY = Input.GetAxis("Axis 7");
            
            transform.Rotate(PitchAroundAxisX* sensitivity * Time.deltaTime, PitchAroundAxisY * sensitivity * Time.deltaTime, 0, Space.Self);
            // Sideways and vertical movement run at a quarter of the forward speed and with
            // inverted sign.
            transform.Translate(-TranslateZ * sensitivity * Time.deltaTime * 0.25f, -TranslateY * sensitivity * Time.deltaTime * 0.25f, TranslateX * sensitivity * Time.deltaTime);
        }
    }
}
