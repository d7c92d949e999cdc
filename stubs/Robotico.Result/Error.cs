// Stands in for the Robotico.Result package: only what PelraNor calls.
namespace Robotico.Result.Errors;

/// <summary>
/// An error value: a code that tells kinds of error apart and a message for people.
/// </summary>
public sealed record Error(string Code, string Message);
