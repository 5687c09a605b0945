using UnityEngine;

namespace GalnoVo
{
    /// <summary>
    /// Plays one-shot clips through an AudioSource on its own object, and finds clips by name in
    /// Resources "Sounds/".
    /// </summary>
    public class AudioManager : LocalSingletonBehaviour<AudioManager>
    {
        private AudioSource source;

        public void Play(AudioClip clip)
        {
            if (source == null)
            {
                source = gameObject.AddComponent<AudioSource>();
            }
            source.PlayOneShot(clip);
        }

        /// <summary>
        /// Returns null when there is no clip of that name.
        /// </summary>
        public AudioClip GetSoundByName(string soundName)
        {
            return Resources.Load<AudioClip>("Sounds/" + soundName);
        }
    }
}
