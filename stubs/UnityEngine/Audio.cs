// Stand-in of the engine's API (no engine runs here, and there is no audio output): AudioClip,
// AudioListener and AudioSource, which keeps its settings and plays a clip for the clip's length.
namespace UnityEngine {
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public sealed class AudioClip : Object {
		public float length { get; set; }
		public int samples { get; set; }
		public int channels { get; set; } = 1;
		public int frequency { get; set; } = 44100;
	}

	public sealed class AudioListener : Behaviour {
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public sealed class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public int priority = 128;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float panLevel = 1f;
		public float dopplerLevel = 1f;
		public AudioRolloffMode rolloffMode;
		public bool ignoreListenerVolume;
		bool m_Playing;
		float m_Start;

		float Elapsed => (Time.time - m_Start) * pitch;
		public bool isPlaying => m_Playing && (loop || clip == null || Elapsed < clip.length);
		public float time {
			get => !m_Playing ? 0f : loop && clip != null && clip.length > 0 ? Mathf.Repeat(Elapsed, clip.length) : Elapsed;
			set => m_Start = Time.time - (pitch != 0 ? value / pitch : 0f);
		}
		public void Play() { m_Playing = true; m_Start = Time.time; }
		public void Play(ulong delay) => Play();
		public void PlayDelayed(float delay) { m_Playing = true; m_Start = Time.time + delay; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() => m_Playing = false;
		public void Pause() => m_Playing = false;
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}
}
