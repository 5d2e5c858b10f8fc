/*
 * Four fade callback signatures, each taking the current FTUE step and a completion flag.
 */
using Source.Core.FTUE;

public delegate void FadeInBeginEvent(FTUEStep currentStep, bool isComplete);
public delegate void FadeInCompleteEvent(FTUEStep currentStep, bool isComplete);
public delegate void FadeOutBeginEvent(FTUEStep currentStep, bool isComplete);
public delegate void FadeOutEndedEvent(FTUEStep currentStep, bool isComplete);
