// Stands in for the Robotico.Result package: only what PelraNor calls.
namespace Robotico.Result;

using System.Diagnostics.CodeAnalysis;
using Robotico.Result.Errors;

/// <summary>
/// The outcome of an operation with no value: success, or an error.
/// </summary>
public sealed class Result
{
    private static readonly Result SuccessResult = new(null);

    private readonly Error? _error;

    private Result(Error? error)
    {
        _error = error;
    }

    public static Result Success() => SuccessResult;

    public static Result Error(Error error) => new(error);

    public static Result<T> Success<T>(T value) => new(value, null);

    public static Result<T> Error<T>(Error error) => new(default!, error);

    public bool IsError([NotNullWhen(true)] out Error? error)
    {
        error = _error;
        return error is not null;
    }
}

/// <summary>
/// The outcome of an operation that gives a value: the value, or an error.
/// </summary>
public sealed class Result<T>
{
    private readonly T _value;
    private readonly Error? _error;

    internal Result(T value, Error? error)
    {
        _value = value;
        _error = error;
    }

    public bool IsSuccess([MaybeNullWhen(false)] out T value, [NotNullWhen(false)] out Error? error)
    {
        value = _value;
        error = _error;
        return error is null;
    }
}
