/*
 * Checks how WebControlProviderHelper.InterpretProgramValues turns a program's status, statements
 * and answers into a web response. It uses a hand-filled program whose Execute does nothing, so
 * every answer comes from the test.
 */
using System.Collections;
using ValreNex.ION.IONDefinitions;
using ValreNex.ION.ProgramServices;
using ValreNex.ION.Types;
using WebReach.Provider;
using Xunit;

/// <summary>
/// WebControlProviderHelper.InterpretProgramValues on answers of a program of the test's own
/// </summary>
public class HelperTests
{
    /// <summary>
    /// Status, Keys and Values are settable so each test places the answers directly. AddStatement,
    /// Clear and Execute are empty, so the helper sees exactly what the test set.
    /// </summary>
    private class AnsweredProgram : IProgram
    {
        public Program.StatusCode Status { get; set; }

        public ICollection Keys { get; set; } = new List<Statement>();

        public ICollection Values { get; set; } = new List<object>();

        public void AddStatement(Statement statement) { }

        public void Clear() { }

        public void Execute(string device, Program.Priority priority, string user, string password, int timeout) { }
    }

    [Fact]
    public void InterpretProgramValues_ReturnsStatusAloneWhenNotOK()
    {
        // Program.StatusCode 1 is UnknownDevice. The test expects it passed through as StatusCode
        // with Result false.
        var program = new AnsweredProgram { Status = (Program.StatusCode)1 };

        var response = new WebControlProviderHelper(program).InterpretProgramValues();

        Assert.False(response.Result);
        Assert.Equal(1, response.StatusCode);
    }

    [Fact]
    public void InterpretProgramValues_SkipsOnlyTheSecurityRegistersNarrowingException()
    {
        // Keys and Values pair by position. The narrowing exception (cause 9) on handle 23602 is
        // expected to be left out. The same cause on handle 7 is expected to be kept, as is the
        // cause 4 exception nested in the Read answer's list beside 42.
        var program = new AnsweredProgram
        {
            Keys = new List<Statement>
            {
                new Statement(23602, (int)Method.Active, null),
                new Statement(7, (int)Method.Active, null),
                new Statement(8, (int)Method.Read, null)
            },
            Values = new List<object>
            {
                new IONExceptionType(9, 23602, "no security status narrowing"),
                new IONExceptionType(9, "seven".ToCharArray(), "no security status narrowing"),
                new ArrayList { 42, new IONExceptionType(4, 8, "denied") }
            }
        };

        var response = new WebControlProviderHelper(program).InterpretProgramValues();

        // Result is expected false while kept exceptions remain, though 42 still comes through.
        // The char array is expected to come back as the text "seven".
        Assert.False(response.Result);
        Assert.Equal(new[] { "42" }, response.Values);
        Assert.Equal(new[] { "seven", "8" }, response.Exceptions.Select(exception => exception.Value));
    }
}
