/// <summary>
/// How HisPlayerCentralManager recovers the ambient environment loop near its end or when it stalls.
/// </summary>
public enum EnvironmentLoopRecoveryMode
{
    RestartUrl,
    SeekToZero,
    SeekThenRestartFallback
}
