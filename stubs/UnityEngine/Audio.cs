// Stand-in of the engine's API (no engine runs here, and there is no audio output): AudioClip,
// AudioListener and AudioSource, which keeps its settings and plays a clip for the clip's length.
namespace UnityEngine {
	public sealed class AudioClip : Object {
		public float length { get; set; }
	}

	public sealed class AudioListener : Behaviour {
	}

	public sealed class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		bool m_Playing;
		float m_Start;

		float Elapsed => Time.time - m_Start;
		public bool isPlaying => m_Playing && (loop || clip == null || Elapsed < clip.length);
		public float time {
			get => !m_Playing ? 0f : loop && clip != null && clip.length > 0 ? Mathf.Repeat(Elapsed, clip.length) : Elapsed;
			set => m_Start = Time.time - value;
		}
		public void Play() { m_Playing = true; m_Start = Time.time; }
		public void PlayOneShot(AudioClip clip) { }
		public void Stop() => m_Playing = false;
	}
}
