/*
 * Test helpers: Value asserts success and returns the value, while Failure asserts failure and
 * returns the error.
 */
namespace PelraNor.Tests;

using Robotico.Result;
using Robotico.Result.Errors;

internal static class Results
{
    public static T Value<T>(Result<T> result)
    {
        Assert.True(result.IsSuccess(out var value, out var error), error?.Message);
        return value!;
    }

    public static Error Failure<T>(Result<T> result)
    {
        Assert.False(result.IsSuccess(out _, out var error));
        return error;
    }
}
