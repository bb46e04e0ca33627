namespace TorvoTro.OFE.Audio
{
	/// <summary>
	/// The channels and sample size of a sound's data.
	/// </summary>
	public enum AudioFormat
	{
		Mono8,
		Mono16,
		Stereo8,
		Stereo16
	}
}
