/*
 * Declares two signals with no payload, for a coin fountain starting and ending.
 */
using SYBEVAN.DependencyInjection.Signals;

public sealed class CoinFountainEndedSignal : Signal { }
public sealed class CoinFountainStartedSignal : Signal { }
