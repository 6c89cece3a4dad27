/// <summary>
/// Timing shared by sound signals: the length of one frame in seconds.
/// </summary>
public static class GemSignal
{
	public const float AMOUNT_OF_TIME_PER_FRAME = 1f / 60f;
}
