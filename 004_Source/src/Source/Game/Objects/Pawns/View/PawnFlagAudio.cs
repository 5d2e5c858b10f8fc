using Source.Game.Objects.Pawns.Client;
using Source.Core.Audio;

namespace Source.Game.Objects.Pawns.View
{
	/// <summary>
	/// an AudioEvent to use with a particular PawnFlag associate
	/// </summary>
	[System.Serializable]
	public class PawnFlagAudio
	{
		/// <summary>
		/// The flag this entry's audio is tied to.
		/// </summary>
		public PawnFlag Flag;
		public AudioEvent EffectAudio;
		/// <summary>
		/// Kept next to EffectAudio and serialized with it.
		/// </summary>
		public int EffectAudioId;
	}
}
