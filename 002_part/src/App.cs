/*
 * Runs a console demo that initializes Repcoder, compiles one sample file into an RCALC instance,
 * lists its outputs, then executes it several times with differently formatted input and prints
 * each result. Every Execute call is followed by the same pair of steps: ShowLastError runs only
 * when the call returned false, and ShowResult runs regardless, so outputs are printed even after
 * a failed run. Repcoder.exit runs on both the compile-failure path and the success path, but not
 * when init itself fails.
 */
using System;

class App {

    /// <summary>
    /// Prints nothing unless RCALC.LastError reports an error, and the ShowError call comes first,
    /// so the text line is written only after it returns.
    /// </summary>
    public static void ShowLastError() {
        if(RCALC.LastError()) {
            RCALC.ShowError(IntPtr.Zero);
            Console.WriteLine(RCALC.ErrorString() + "\n");
        }
    }

    /// <summary>
    /// Outputs are numbered from 1 through OutputCount inclusive, so a count of 0 prints nothing.
    /// OutString is read only for outputs that are not null, and null outputs print as &lt;NULL&gt;
    /// instead.
    /// </summary>
    public static void ShowResult(RCALC rc) { // example of RCALC interface

        int Nout = rc.OutputCount();

        for(int i = 1; i <= Nout; i++) {

            bool IsNull = rc.OutIsNull(i);
            string Name = rc.OutName(i);
            string TypeName = rc.OutTypeName(i);
            string strValue = IsNull ? "<NULL>" : rc.OutString(i);

            Console.WriteLine(i + "). " + Name + " [" + TypeName + "]: " + strValue);
        }
    }

    public static void Main() {

        bool r = Repcoder.init();

        if(!r)
            Console.WriteLine("Repcoder.init() error ...");
        else {

            RCALC rc = new RCALC();

            r = rc.CompileFile(@".\Samples\test2.txt", 0);

            if(!r) {
                RCALC.ShowError(IntPtr.Zero);

                if(RCALC.LastError())
                    Console.WriteLine(RCALC.ErrorString() + "\n");

                Repcoder.exit();
            } else {

                string CompiledText = rc.CompiledText(true);

                if(CompiledText != string.Empty) {
                    Console.WriteLine("\n******* Compiled text ***************\n");
                    Console.WriteLine(CompiledText);
                    Console.WriteLine("\n\n******* End of compiled text ********\n");
                }

                int Nout = rc.OutputCount();

                Console.WriteLine("nOut = " + Nout + "\n");

                // Uses the same 1-based numbering as ShowResult but prints only names and types,
                // before any Execute has run.
                for(int i = 1; i <= Nout; i++) {
                    string Name = rc.OutName(i);
                    string TypeName = rc.OutTypeName(i);

                    Console.WriteLine(i + "). " + Name + " [" + TypeName + "]");
                }

                Console.WriteLine("\nResults:\n");


                // The one-argument overload is handed values joined by ###, while the next two
                // calls pass their separator explicitly.
                r = rc.Execute("-12.3456###-5.67");
                if(!r) ShowLastError();
                ShowResult(rc);
                Console.WriteLine();


                // rc2 is built from rc right after the first run and is never executed again in
                // this method; its outputs 1, 2, 3 and 8 are the ones read at the end of Main.
                RCALC rc2 = new RCALC(rc);
                r = rc.Execute("0.23|8.43", "|");
                if(!r) ShowLastError();
                ShowResult(rc);
                Console.WriteLine();


                r = rc.Execute("45 @ -34.67", " @ ");
                if(!r) ShowLastError();
                ShowResult(rc);
                Console.WriteLine();


                // This call and the next leave one side of the ### empty: here the first value, in
                // the next call the second.
                r = rc.Execute("###457.93");
                if(!r) ShowLastError();
                ShowResult(rc);
                Console.WriteLine();


                r = rc.Execute("786###");
                if(!r) ShowLastError();
                ShowResult(rc);
                Console.WriteLine();


                // Passes no input text at all, unlike the string-array overload below, which
                // supplies each value as its own element with no separator.
                r = rc.Execute();
                if(!r) ShowLastError();
                ShowResult(rc);
                Console.WriteLine();


                string[] InputValues = { "7.234", "-0.03498" };

                r = rc.Execute(InputValues);
                if(!r) ShowLastError();
                ShowResult(rc);
                Console.WriteLine();


                Console.WriteLine();
                Console.WriteLine("Out1 (numeric) = " + rc2.OutNumeric(1));
                Console.WriteLine("Out1 (double) = " + rc2.OutDouble(1));
                Console.WriteLine("Out1 (int) = " + rc2.OutInt(1));
                Console.WriteLine("Out1 (string) = " + rc2.OutString(1));
                Console.WriteLine();
                Console.WriteLine("Out2 (numeric) = " + rc2.OutNumeric(2));
                Console.WriteLine("Out2 (double) = " + rc2.OutDouble(2));
                Console.WriteLine("Out2 (int) = " + rc2.OutInt(2));
                Console.WriteLine("Out2 (string) = " + rc2.OutString(2));
                Console.WriteLine("");
                Console.WriteLine("Out3 (numeric) = " + rc2.OutNumeric(3));
                Console.WriteLine("Out3 (double) = " + rc2.OutDouble(3));
                Console.WriteLine("Out3 (int) = " + rc2.OutInt(3));
                Console.WriteLine("Out3 (string) = " + rc2.OutString(3));

                // The long from OutTime is passed unchanged to RCALC.Year, Month and Day to build
                // the printed date.
                long Out8 = rc2.OutTime(8);

                Console.WriteLine();
                Console.WriteLine("Out8 (date) = " + RCALC.Year(Out8) + "-" +
                    RCALC.Month(Out8) + "-" + RCALC.Day(Out8));
                Console.WriteLine("Out8 (string) = " + rc2.OutString(8));

                Repcoder.exit();
            }
        }
    }
}
