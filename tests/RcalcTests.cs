/*
 * Checks RCALC from compiling source text, through execution, to reading typed results back.
 * Compiled fails the test with the current error text when compilation fails. Listing flattens all
 * inputs and then all outputs into one line, so most checks compare a single string. Error state
 * is read through the static LastError and ErrorString: Compile and Execute set it on failure and
 * clear it on success, so each check reads it right after the call that set it. Later tests cover
 * rounding on assignment, date arithmetic, copies and packed millisecond times.
 */
using System;
using Xunit;

/// <summary>RCALC on the engine stand-in: compile, run, typed reads, errors, copies and packed times.</summary>
public class RcalcTests
{
    /// <summary>
    /// RCALC.ErrorString() is evaluated after Compile as the second argument to Assert.True, so a
    /// failing test shows the compile error.
    /// </summary>
    static RCALC Compiled(string source)
    {
        var rc = new RCALC();
        Assert.True(rc.Compile(source), RCALC.ErrorString());
        return rc;
    }

    /// <summary>
    /// Inputs and outputs are numbered from 1 and a null value is written as NULL. Trim drops the
    /// trailing space, giving "2 3 5" for A=2, B=3, S=5.
    /// </summary>
    static string Listing(RCALC rc)
    {
        string text = "";
        for (int i = 1; i <= rc.InputCount(); i++) text += (rc.InputIsNull(i) ? "NULL" : rc.InputString(i)) + " ";
        for (int i = 1; i <= rc.OutputCount(); i++) text += (rc.OutIsNull(i) ? "NULL" : rc.OutString(i)) + " ";
        return text.Trim();
    }

    [Fact]
    public void CompiledFromTextRunsWithAnArrayAndReadsTypedOutputs()
    {
        // The "-- cents" remark and the line layout do not reach the compiled text. Each line
        // shows its declared number, "=" becomes ":=", and the expression appears in postfix order
        // with unary minus written as NEG.
        var rc = Compiled("INPUT PRICE NUMERIC(15,2); INPUT QTY INTEGER;\n" +
            "OUTPUT NET NUMERIC(15,2) = PRICE * QTY;  -- cents\n" +
            "OUTPUT THIRD DOUBLE PRECISION = -NET / 3;\n" +
            "OUTPUT NOTE VARCHAR(30) = QTY || ' pcs at ' || PRICE;");
        Assert.Equal("INPUT 1 PRICE NUMERIC(15,2)\nINPUT 2 QTY INTEGER\nOUTPUT 1 NET NUMERIC(15,2) := PRICE QTY *\n" +
            "OUTPUT 2 THIRD DOUBLE PRECISION := NET NEG 3 /\nOUTPUT 3 NOTE VARCHAR(30) := QTY ' pcs at ' || PRICE ||",
            rc.CompiledText(false));
        Assert.True(rc.IsCompiled());
        Assert.False(rc.IsExecuted());

        // " 12.345 " is trimmed and rounded to scale 2, so PRICE is held as the scaled integer
        // 1235, that is 12.35. NET = 12.35 × 4 = 49.40, stored as 4940. THIRD = -49.40 / 3 =
        // -16.4666…, shown with 15 significant digits and read as -16 by the integer and numeric
        // getters. The text output NOTE gives 0.0 and 0 from the double and time getters. Type
        // codes seen here are 2 for NUMERIC, 3 for DOUBLE PRECISION and 4 for VARCHAR.
        Assert.True(rc.Execute(new[] { " 12.345 ", "4" }));
        Assert.True(rc.IsExecuted());
        Assert.Equal(("PRICE", "NUMERIC(15,2)", 2, 2, 1235L), (rc.InputName(1), rc.InputTypeName(1),
            rc.InputType(1), rc.InputTypeNumericScale(1), rc.InputNumeric(1)));
        Assert.Equal((4, 4.0), (rc.InputInt(2), rc.InputDouble(2)));
        Assert.Equal(("49.40", 4940L, 49.4, 49, 2), (rc.OutString(1), rc.OutNumeric(1), rc.OutDouble(1), rc.OutInt(1),
            rc.OutTypeNumericScale(1)));
        Assert.Equal(("-16.4666666666667", 3, -16L, -16, 0), (rc.OutString(2), rc.OutType(2), rc.OutNumeric(2),
            rc.OutInt(2), rc.OutTypeNumericScale(2)));
        Assert.Equal(("4 pcs at 12.35", "VARCHAR(30)", 4, 30, 0.0, 0L), (rc.OutString(3), rc.OutTypeName(3), rc.OutType(3),
            rc.OutTypeTextLen(3), rc.OutDouble(3), rc.OutTime(3)));
    }

    [Fact]
    public void JoinedStringFormsSplitOnTheirSeparator()
    {
        var rc = Compiled("INPUT A INTEGER; INPUT B INTEGER; OUTPUT S INTEGER = A + B;");
        // Without a separator argument the string splits on "###". An empty piece at either end
        // makes that input NULL, and the sum becomes NULL too. An empty separator leaves "7|8"
        // whole, so it fails as a single INTEGER. Execute with no arguments runs with every input
        // NULL. Three pieces for two inputs fail.
        Assert.True(rc.Execute("2###3"));
        Assert.Equal("2 3 5", Listing(rc));
        Assert.True(rc.Execute("2 @ 3", " @ "));
        Assert.Equal("2 3 5", Listing(rc));
        Assert.True(rc.Execute("###3"));
        Assert.Equal("NULL 3 NULL", Listing(rc));
        Assert.True(rc.Execute("2###"));
        Assert.Equal("2 NULL NULL", Listing(rc));
        Assert.False(rc.Execute("7|8", ""));
        Assert.Equal("input 1 A: '7|8' is not a valid INTEGER", RCALC.ErrorString());
        Assert.True(rc.Execute());
        Assert.Equal("NULL NULL NULL", Listing(rc));
        Assert.False(rc.Execute("1###2###3"));
        Assert.Equal("3 input values given for 2 inputs", RCALC.ErrorString());
    }

    [Fact]
    public void CompileAndExecutionErrorsSetTheErrorTextUntilASuccess()
    {
        var rc = new RCALC();
        // A failed compile sets LastError, names the line (counted from 1, here 2) and leaves the
        // object uncompiled. The next successful compile clears LastError.
        Assert.False(rc.Compile("INPUT A INTEGER;\nOUTPUT B NUMERIC(5,2) = A +;"));
        Assert.True(RCALC.LastError());
        Assert.Equal("line 2: expression expected, found ';'", RCALC.ErrorString());
        Assert.False(rc.IsCompiled());

        Assert.True(rc.Compile("INPUT A INTEGER;\nOUTPUT B NUMERIC(5,2) = 10 / A;"));
        Assert.False(RCALC.LastError());
        Assert.True(rc.Execute(new[] { "8" }));
        // Division by zero makes Execute fail, leaves B null, and GetState reads 2 afterwards. The
        // next successful run clears LastError and ErrorString and gives 10 / 4 = 2.50.
        Assert.False(rc.Execute(new[] { "0" }));
        Assert.True(RCALC.LastError());
        Assert.Equal("output 1 B: division by zero", RCALC.ErrorString());
        Assert.Equal(2, rc.GetState());
        Assert.True(rc.OutIsNull(1));

        Assert.True(rc.Execute(new[] { "4" }));
        Assert.False(RCALC.LastError());
        Assert.Equal("", RCALC.ErrorString());
        Assert.Equal("2.50", rc.OutString(1));
    }

    [Theory]
    [InlineData("INPUT A MONEY;", "line 1: unknown type 'MONEY'")]
    [InlineData("INPUT A INTEGER;\nOUTPUT B INTEGER = A + B;", "line 2: unknown name 'B'")]
    [InlineData("INPUT A INTEGER;\n\nINPUT a DATE;", "line 3: 'a' is declared twice")]
    [InlineData("INPUT A VARCHAR(5);\nOUTPUT B DATE = A;", "line 2: cannot assign text to DATE output B")]
    [InlineData("INPUT A DATE;\nOUTPUT B DATE = A * 2;", "line 2: cannot apply * to date and number")]
    [InlineData("INPUT A NUMERIC(19,2);", "line 1: NUMERIC(19,2) is not a valid type")]
    public void CompileErrorsNameTheirLine(string source, string error)
    {
        Assert.False(new RCALC().Compile(source));
        Assert.Equal(error, RCALC.ErrorString());
    }

    [Theory]
    [InlineData("INPUT A NUMERIC(4,2);", "123.45", "input 1 A: value 123.45 does not fit NUMERIC(4,2)")]
    [InlineData("INPUT A INTEGER; OUTPUT B INTEGER = A * 2;", "2000000000", "output 1 B: value 4000000000 does not fit INTEGER")]
    [InlineData("INPUT A VARCHAR(3); OUTPUT B VARCHAR(4) = A || '!!';", "abc", "output 1 B: text of 5 characters does not fit VARCHAR(4)")]
    [InlineData("INPUT A DATE;", "2023-02-29", "input 1 A: '2023-02-29' is not a valid DATE")]
    [InlineData("INPUT A TIMESTAMP;", "2024-01-01 24:00", "input 1 A: '2024-01-01 24:00' is not a valid TIMESTAMP")]
    public void ValuesThatDoNotConvertOrFitStopTheRun(string source, string value, string error)
    {
        // Each value fails on input conversion or on output assignment. 123.45 has three integer
        // digits where NUMERIC(4,2) allows two. 2000000000 × 2 exceeds the INTEGER range. 'abc!!'
        // has 5 characters. 2023 has no 29 February, and hour 24 is refused.
        var rc = Compiled(source);
        Assert.False(rc.Execute(new[] { value }));
        Assert.Equal(error, RCALC.ErrorString());
    }

    [Fact]
    public void AssignmentRoundsHalfAwayFromZero()
    {
        var rc = Compiled("INPUT X DOUBLE PRECISION; INPUT M NUMERIC(6,1);\n" +
            "OUTPUT I INTEGER = X; OUTPUT N NUMERIC(10,2) = X; OUTPUT J INTEGER = M;");
        Assert.True(rc.Execute(new[] { "2.5", "-0.05" }));
        Assert.Equal("2.5 -0.1 3 2.50 0", Listing(rc));
        Assert.True(rc.Execute(new[] { "-1.005", "-2.5" }));
        Assert.Equal("-1.005 -2.5 -1 -1.01 -3", Listing(rc));
        Assert.Equal(-3, rc.InputInt(2));
        rc = Compiled("INPUT A NUMERIC(18,2); INPUT B DOUBLE PRECISION; OUTPUT THIRD NUMERIC(18,6) = B / 3;");
        Assert.True(rc.Execute(new[] { "12345678901234.56", "4000000000" }));
        // NUMERIC(18,2) holds 12345678901234.56 exactly, and 4000000000 / 3 comes out at six
        // decimals as 1333333333.333333.
        Assert.Equal("12345678901234.56 4000000000 1333333333.333333", Listing(rc));
    }

    [Fact]
    public void DateArithmeticCountsWholeDaysForDates()
    {
        var rc = Compiled("INPUT D DATE; INPUT N DOUBLE PRECISION;\n" +
            "OUTPUT PLUS DATE = D + N; OUTPUT MINUS DATE = D - N; OUTPUT STAMP TIMESTAMP = N + TIMESTAMP '2024-03-01 00:00:00';\n" +
            "OUTPUT SPAN DOUBLE PRECISION = D - DATE '2023-12-31'; OUTPUT EARLY DATE = STAMP - 20000;");
        // DATE results count only whole days: 2024-03-01 plus 1.75 gives 2024-03-02, and minus
        // 1.75 gives 2024-02-29. A TIMESTAMP keeps the fraction, so 1.75 days is 42 hours and
        // STAMP is 2024-03-02 18:00. D minus 2023-12-31 is 31 + 29 + 1 = 61 days.
        Assert.True(rc.Execute(new[] { "2024-03-01", "1.75" }));
        Assert.Equal("2024-03-01 1.75 2024-03-02 2024-02-29 2024-03-02 18:00:00.000 61 1969-05-30", Listing(rc));
    }

    [Fact]
    public void CopiesKeepTheirResultsWhileTheOriginalRunsAgain()
    {
        var rc = Compiled("INPUT A INTEGER; OUTPUT B INTEGER = A * 2;");
        // The copy constructor and CopyFrom both take the compiled program with its results, and
        // CopyFrom replaces the program other had. Copying an object onto itself returns false.
        // Afterwards all three run apart: neither rc's second run nor other's run changes copy
        // from "5 10".
        Assert.True(rc.Execute(new[] { "5" }));
        var copy = new RCALC(rc);
        var other = Compiled("INPUT Z DATE;");
        Assert.True(other.CopyFrom(rc));
        Assert.False(rc.CopyFrom(rc));

        Assert.True(rc.Execute(new[] { "7" }));
        Assert.Equal("7 14", Listing(rc));
        Assert.Equal("5 10", Listing(copy));
        Assert.Equal("5 10", Listing(other));
        Assert.True(copy.IsExecuted());
        Assert.True(other.Execute(new[] { "1" }));
        Assert.Equal("1 2", Listing(other));
        Assert.Equal("5 10", Listing(copy));
    }

    [Fact]
    public void DatePartsOfATimestampOutput()
    {
        var rc = Compiled("INPUT T TIMESTAMP; OUTPUT LATER TIMESTAMP = T + 1.5; OUTPUT EARLIER TIMESTAMP = T - 19782;");
        // LATER is 36 hours after 2024-02-28 23:59:58.25, crossing 29 February. OutTime gives Unix
        // milliseconds in UTC. 2024-02-28 is day 19781 after 1970-01-01, so 19782 days earlier is
        // day -1 at 23:59:58.250, that is -1750 ms. The static part getters still give 1969-12-31
        // and 250 ms, not negative parts.
        Assert.True(rc.Execute(new[] { "2024-02-28 23:59:58.25" }));
        long later = rc.OutTime(1), earlier = rc.OutTime(2);
        Assert.Equal(new DateTimeOffset(2024, 3, 1, 11, 59, 58, 250, TimeSpan.Zero).ToUnixTimeMilliseconds(), later);
        Assert.Equal(new[] { 2024, 3, 1, 11, 59, 58, 250 }, new[] { RCALC.Year(later), RCALC.Month(later),
            RCALC.Day(later), RCALC.Hour(later), RCALC.Minute(later), RCALC.Second(later), RCALC.Millisec(later) });
        Assert.Equal(new[] { 1969, 12, 31, 23, 59, 58, 250 }, new[] { RCALC.Year(earlier), RCALC.Month(earlier),
            RCALC.Day(earlier), RCALC.Hour(earlier), RCALC.Minute(earlier), RCALC.Second(earlier), RCALC.Millisec(earlier) });
    }

    [Fact]
    public void CompileFileNamesAFileThatCannotBeRead()
    {
        // The message shows the path starting with "./" and using forward slashes instead of the
        // backslashes given.
        Assert.False(new RCALC().CompileFile(@".\Samples\missing.txt", 0));
        Assert.Equal("cannot read the file './Samples/missing.txt'", RCALC.ErrorString());
    }

    [Fact]
    public void ErrorDialogAndStatusWindowWriteToStandardError()
    {
        // With a status window set, each compile and execute writes a status line to standard
        // error, tagged with the number GetHandle returns. ShowError then writes the last error
        // text there as well.
        var rc = new RCALC();
        rc.SetStatusWindow((IntPtr)1);
        string written = NativeOutput.Capture(2, () => {
            rc.Compile("INPUT A INTEGER; OUTPUT B INTEGER = 1 / A;");
            rc.Execute(new[] { "0" });
            RCALC.ShowError(IntPtr.Zero);
        });
        int h = rc.GetHandle();
        Assert.Equal($"calc {h}: compile done, 1 inputs, 1 outputs\ncalc {h}: execute failed, 1 inputs, 1 outputs\n" +
            "output 1 B: division by zero\n", written);
    }
}
