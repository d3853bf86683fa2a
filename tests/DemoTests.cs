/*
 * Runs the two demo programs as dotnet child processes, feeds their standard input a fixed string
 * and checks what they print. Run finds the part folder by climbing from the test output
 * directory, so each demo reads its files relative to that folder. Demo2's output is compared
 * whole, while Demo1 is checked by fragments for chosen samples and typed values. The
 * assembly-wide attribute turns off parallel test runs, so no two tests start processes or
 * redirect descriptors at the same time.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Both demo programs started as a user starts them, from their part folders, with typed lines.</summary>
public class DemoTests
{
    /// <summary>
    /// Starts dotnet with the program's dll from the test output folder but sets the working
    /// directory to the nearest ancestor that holds part; for "001_part" it climbs from the bin
    /// folder until root/001_part exists. Standard error is read but dropped. The returned text is
    /// standard output with "\r\n" turned into "\n", so expected strings use "\n" alone.
    /// </summary>
    public static string Run(string part, string program, string typed)
    {
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, part))) root = Path.GetDirectoryName(root);
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program)) {
            WorkingDirectory = Path.Combine(root, part),
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        using var process = Process.Start(start);
        // The typed text is written in one go and stdin is then closed, so the demo reaches end of
        // input after the last typed line instead of waiting for more.
        process.StandardInput.Write(typed);
        process.StandardInput.Close();
        // Standard error is drained asynchronously while standard output is read to the end;
        // reading one pipe while the other fills could block both processes.
        var errors = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        errors.Wait();
        return output.Replace("\r\n", "\n");
    }

    /// <summary>
    /// Demo1 always runs from 001_part, and the first typed line chooses the sample.
    /// </summary>
    static string Demo1(string typed) => Run("001_part", "Demo1.dll", typed);

    // test2.txt: A NUMERIC(15,4), B DOUBLE; TOTAL = A + B, PRODUCT = A * B, ROUNDED = A - B, RATIO = A / B,
    // MEAN = (A + B) / 2, NEG_TOTAL = -TOTAL * 2, LABEL = 'A=' || A || ', B=' || B,
    // DUE = DATE '2024-01-01' + (A - B) * 10. Run 1: -12.3456 and -5.67 give -18.0156, 69.999552,
    // -6.6756, 2.1773545, -9.0078, 36.04 and -66.756 days; an empty value makes every output NULL.
    const string Demo2Output = """

        ******* Compiled text ***************

        INPUT 1 A NUMERIC(15,4)
        INPUT 2 B DOUBLE PRECISION
        OUTPUT 1 TOTAL NUMERIC(15,2) := A B +
        OUTPUT 2 PRODUCT DOUBLE PRECISION := A B *
        OUTPUT 3 ROUNDED INTEGER := A B -
        OUTPUT 4 RATIO NUMERIC(18,6) := A B /
        OUTPUT 5 MEAN DOUBLE PRECISION := A B + 2 /
        OUTPUT 6 NEG_TOTAL NUMERIC(15,2) := TOTAL NEG 2 *
        OUTPUT 7 LABEL VARCHAR(60) := 'A=' A || ', B=' || B ||
        OUTPUT 8 DUE DATE := DATE '2024-01-01' A B - 10 * +


        ******* End of compiled text ********

        nOut = 8

        1). TOTAL [NUMERIC(15,2)]
        2). PRODUCT [DOUBLE PRECISION]
        3). ROUNDED [INTEGER]
        4). RATIO [NUMERIC(18,6)]
        5). MEAN [DOUBLE PRECISION]
        6). NEG_TOTAL [NUMERIC(15,2)]
        7). LABEL [VARCHAR(60)]
        8). DUE [DATE]

        Results:

        1). TOTAL [NUMERIC(15,2)]: -18.02
        2). PRODUCT [DOUBLE PRECISION]: 69.999552
        3). ROUNDED [INTEGER]: -7
        4). RATIO [NUMERIC(18,6)]: 2.177354
        5). MEAN [DOUBLE PRECISION]: -9.0078
        6). NEG_TOTAL [NUMERIC(15,2)]: 36.04
        7). LABEL [VARCHAR(60)]: A=-12.3456, B=-5.67
        8). DUE [DATE]: 2023-10-27

        1). TOTAL [NUMERIC(15,2)]: 8.66
        2). PRODUCT [DOUBLE PRECISION]: 1.9389
        3). ROUNDED [INTEGER]: -8
        4). RATIO [NUMERIC(18,6)]: 0.027284
        5). MEAN [DOUBLE PRECISION]: 4.33
        6). NEG_TOTAL [NUMERIC(15,2)]: -17.32
        7). LABEL [VARCHAR(60)]: A=0.2300, B=8.43
        8). DUE [DATE]: 2023-10-11

        1). TOTAL [NUMERIC(15,2)]: 10.33
        2). PRODUCT [DOUBLE PRECISION]: -1560.15
        3). ROUNDED [INTEGER]: 80
        4). RATIO [NUMERIC(18,6)]: -1.297952
        5). MEAN [DOUBLE PRECISION]: 5.165
        6). NEG_TOTAL [NUMERIC(15,2)]: -20.66
        7). LABEL [VARCHAR(60)]: A=45.0000, B=-34.67
        8). DUE [DATE]: 2026-03-07

        1). TOTAL [NUMERIC(15,2)]: <NULL>
        2). PRODUCT [DOUBLE PRECISION]: <NULL>
        3). ROUNDED [INTEGER]: <NULL>
        4). RATIO [NUMERIC(18,6)]: <NULL>
        5). MEAN [DOUBLE PRECISION]: <NULL>
        6). NEG_TOTAL [NUMERIC(15,2)]: <NULL>
        7). LABEL [VARCHAR(60)]: <NULL>
        8). DUE [DATE]: <NULL>

        1). TOTAL [NUMERIC(15,2)]: <NULL>
        2). PRODUCT [DOUBLE PRECISION]: <NULL>
        3). ROUNDED [INTEGER]: <NULL>
        4). RATIO [NUMERIC(18,6)]: <NULL>
        5). MEAN [DOUBLE PRECISION]: <NULL>
        6). NEG_TOTAL [NUMERIC(15,2)]: <NULL>
        7). LABEL [VARCHAR(60)]: <NULL>
        8). DUE [DATE]: <NULL>

        1). TOTAL [NUMERIC(15,2)]: <NULL>
        2). PRODUCT [DOUBLE PRECISION]: <NULL>
        3). ROUNDED [INTEGER]: <NULL>
        4). RATIO [NUMERIC(18,6)]: <NULL>
        5). MEAN [DOUBLE PRECISION]: <NULL>
        6). NEG_TOTAL [NUMERIC(15,2)]: <NULL>
        7). LABEL [VARCHAR(60)]: <NULL>
        8). DUE [DATE]: <NULL>

        1). TOTAL [NUMERIC(15,2)]: 7.20
        2). PRODUCT [DOUBLE PRECISION]: -0.25304532
        3). ROUNDED [INTEGER]: 7
        4). RATIO [NUMERIC(18,6)]: -206.803888
        5). MEAN [DOUBLE PRECISION]: 3.59951
        6). NEG_TOTAL [NUMERIC(15,2)]: -14.40
        7). LABEL [VARCHAR(60)]: A=7.2340, B=-0.03498
        8). DUE [DATE]: 2024-03-13


        Out1 (numeric) = -1802
        Out1 (double) = -18.02
        Out1 (int) = -18
        Out1 (string) = -18.02

        Out2 (numeric) = 70
        Out2 (double) = 69.999552
        Out2 (int) = 70
        Out2 (string) = 69.999552

        Out3 (numeric) = -7
        Out3 (double) = -7
        Out3 (int) = -7
        Out3 (string) = -7

        Out8 (date) = 2023-10-27
        Out8 (string) = 2023-10-27
        """;

    [Fact]
    public void Demo2PrintsEveryRunComputedFromItsInputs()
    {
        // The raw string literal has no final newline but the program's last line does, hence the
        // added "\n". Nothing is typed. For example, TOTAL -18.0156 shows as -18.02 at scale 2 and
        // reads back as numeric -1802.
        Assert.Equal(Demo2Output + "\n", Run("002_part", "Demo2.dll", ""));
    }

    [Fact]
    public void Demo1ListsTheOutputsThatTwoInputsMake()
    {
        // Sample 13 with NET 80.00 and TAX_PERCENT 19: the expected numbers match TAX = 80.00 × 19
        // / 100 = 15.20 and GROSS = 80.00 + 15.20 = 95.20. The typed 19 is listed as 19.00 at
        // scale 2.
        string output = Demo1("13\n80.00\n19\n");
        Assert.Contains("\nOUTPUT 3 RECEIPT VARCHAR(80) := 'net ' NET || ' + tax ' || TAX || ' = ' || GROSS ||\n", output);
        // The input prompts run together on one line because the typed answers come from the pipe
        // and are not echoed, so no newline follows them.
        Assert.Contains("1). NET [NUMERIC(12,2)]: 2). TAX_PERCENT [NUMERIC(5,2)]: \nINPUT:\n\n" +
            "1). NET [NUMERIC(12,2)]: 80.00\n2). TAX_PERCENT [NUMERIC(5,2)]: 19.00\n\nOUTPUT:\n\n" +
            "1). TAX [NUMERIC(12,2)]: 15.20\n2). GROSS [NUMERIC(12,2)]: 95.20\n" +
            "3). RECEIPT [VARCHAR(80)]: net 80.00 + tax 15.20 = 95.20\n", output);
    }

    [Fact]
    public void Demo1PrintsNullForAnEmptyAnswerAndWhatDependsOnIt()
    {
        // The empty third line leaves TAX_PERCENT without a value. TAX, GROSS and RECEIPT then all
        // show <NULL>, while NET keeps 80.00.
        Assert.EndsWith("1). NET [NUMERIC(12,2)]: 80.00\n2). TAX_PERCENT [NUMERIC(5,2)]: <NULL>\n\nOUTPUT:\n\n" +
            "1). TAX [NUMERIC(12,2)]: <NULL>\n2). GROSS [NUMERIC(12,2)]: <NULL>\n3). RECEIPT [VARCHAR(80)]: <NULL>\n",
            Demo1("13\n80.00\n\n"));
    }

    [Fact]
    public void Demo1RefusesANumberOutsideOneToEighteen()
    {
        // With 19 the demo prints only its prompt and the range message, so the whole output is
        // compared.
        Assert.Equal("Enter the sample number (1, 2, ..., 18): The sample number must be an integer from 1 to 18 ...)\n",
            Demo1("19\n"));
    }

    [Fact]
    public void Demo1PrintsTheEngineErrorBeforeTheListing()
    {
        // Sample 15 gets 100 and then "abc" for the INTEGER input ITEMS. The error line must start
        // before "\nINPUT:\n"; if the listing is missing, IndexOf gives -1 and the range check
        // fails.
        string output = Demo1("15\n100\nabc\n");
        int error = output.IndexOf("input 2 ITEMS: 'abc' is not a valid INTEGER\n");
        Assert.InRange(error, 0, output.IndexOf("\nINPUT:\n"));
        Assert.EndsWith("2). ITEMS [INTEGER]: <NULL>\n\nOUTPUT:\n\n1). AVERAGE [NUMERIC(12,2)]: <NULL>\n", output);
    }

    [Fact]
    public void Demo1CompilesAndRunsEverySample()
    {
        // Only the sample number is typed, so each sample meets closed input afterwards. The test
        // checks only that the compiled text header and a first numbered output appear, for each
        // of the 18 samples.
        for (int sample = 1; sample <= 18; sample++) {
            string output = Demo1(sample + "\n");
            Assert.Contains("******* Compiled text ***************\n\n", output);
            Assert.Contains("\nOUTPUT:\n\n1). ", output);
        }
    }
}
