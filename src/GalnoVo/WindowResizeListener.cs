/*
 * Polls the main camera's pixel aspect ratio every half second and raises onWindowResized with the
 * new value whenever it differs from the last one seen. On quit it writes fixed width, height and
 * fullscreen values under the Screenmanager PlayerPrefs keys.
 */
using UnityEngine;
using System.Collections;

namespace GalnoVo {

    public class WindowResizeListener : LocalSingletonBehaviour<WindowResizeListener> {

        public float aspectRatio { get; private set; }

        /// <summary>
        /// The empty delegate lets the event be invoked without a null check when nothing has
        /// subscribed.
        /// </summary>
        public event System.Action<float> onWindowResized = delegate {};

        public override void DoAwake() {
            // Starting at zero means the first poll with a nonzero ratio counts as a change, so
            // subscribers get an initial event.
            aspectRatio = 0;
        }

        IEnumerator Start() {
            float newAspectRatio = 0;
            while(true) {
                newAspectRatio = (float)Camera.main.pixelWidth /(float)Camera.main.pixelHeight;
                if(!newAspectRatio.Equals(aspectRatio)) {
                    aspectRatio = newAspectRatio;
                    onWindowResized(aspectRatio);
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        void OnApplicationQuit() {
            PlayerPrefs.SetInt("Screenmanager Resolution Width",  1024);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", 768);
            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", 0);
        }
    }
}
