/*
 * Parameterless callback signalling that visibility has changed.
 */
using NorviRio.Core;

public delegate void VisibilityChangedEvent();
