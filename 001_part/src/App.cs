/*
 * Runs one of eighteen numbered sample scripts from the console: it reads a sample number,
 * compiles the matching file, prints the compiled text, asks for each input value and then
 * executes. Main calls Repcoder.init before creating the RCALC object and calls Repcoder.exit on
 * both the compile-failure path and the normal path. Execute runs the script and lists every input
 * and output. Error reporting goes through static RCALC members, so it reflects the last failing
 * call rather than one instance.
 */
using System;

class App
{
    public static void ShowLastError()
    {
        // Prints only when an error is pending: it shows the error with a zero window handle, then
        // writes its text.
        if (RCALC.LastError())
        {
            RCALC.ShowError(IntPtr.Zero);
            Console.WriteLine(RCALC.ErrorString() + "\n");
        }
    }

    public static void Execute( RCALC rc, string []Inputs ) 
    {
      bool bRes;

      int input_count;
      int output_count;
      int cnt;

      bool bNull;
      string sName;
      string sType;
      string sValue;

      // A failed run is reported but does not stop the listing, so inputs and outputs are still
      // printed afterwards.
      bRes = rc.Execute(Inputs);
      if (!bRes) ShowLastError();

      Console.WriteLine("\nINPUT:\n");

      input_count = rc.InputCount();
      // RCALC numbers inputs from 1, so the loop runs from 1 to the count inclusive.
      for (cnt = 1; cnt <= input_count; cnt++)
      {
         bNull = rc.InputIsNull(cnt);
         sName = rc.InputName(cnt);
         sType = rc.InputTypeName(cnt);
         // The null check comes first, so a null value prints as <NULL> and InputString is not
         // called for it.
         if (bNull) sValue = "<NULL>";
         else sValue = rc.InputString(cnt);
         Console.WriteLine(cnt + "). " + sName + " [" + sType + "]: " + sValue);
      }

      Console.WriteLine("\nOUTPUT:\n");

      output_count = rc.OutputCount();
      for (cnt = 1; cnt <= output_count; cnt++)
      {
        bNull = rc.OutIsNull(cnt);
        sName = rc.OutName(cnt);
        sType = rc.OutTypeName(cnt);
        if (bNull) sValue = "<NULL>";
        else sValue = rc.OutString(cnt);
        Console.WriteLine(cnt + "). " + sName + " [" + sType + "]: " + sValue);
      }
   }

    public static void Main()
    {
      RCALC           rc;
      bool            bRes;
      string          szPath;

      int             input_count;
      int             cnt;
      string []       InputValues;
      string          sliName;
      string          sliType;
      string          compiled_text;

      int             sample_no;

      Console.Write("Enter the sample number (1, 2, ..., 18): ");
      // Non-numeric input becomes 0, which the range check below rejects.
      if (!Int32.TryParse(Console.ReadLine(), out sample_no)) sample_no = 0;
      if (sample_no < 1 || sample_no > 18) 
      {
         Console.WriteLine("The sample number must be an integer from 1 to 18 ...)");
         return;
      }

      bRes = Repcoder.init();
      if (!bRes)
      {
         Console.WriteLine("Repcoder.init() error ...");
         return;
      }

      rc = new RCALC();

      // For example, sample 7 gives .\Samples\sample_07.txt and sample 12 gives sample_12.txt. The
      // path is relative to the current directory.
      szPath = ".\\Samples\\sample_";
      if (sample_no <= 9) szPath += "0";
      szPath += sample_no + ".txt";

      bRes = rc.CompileFile(szPath, 0);
      if (!bRes)
      {
        RCALC.ShowError(IntPtr.Zero);
        if (RCALC.LastError()) Console.WriteLine(RCALC.ErrorString() + "\n");
        // Releases the library before leaving, because the normal Repcoder.exit call at the end is
        // never reached on this path.
        Repcoder.exit();
        return;
      }

      compiled_text = rc.CompiledText(true);
      if (compiled_text != String.Empty)
      {
         Console.WriteLine("\n******* Compiled text ***************\n");
         Console.WriteLine(compiled_text);
         Console.WriteLine("\n*************************************\n");
      }

      input_count = rc.InputCount();
      // Starting with an empty array means Execute always receives a non-null array, even when the
      // script has no inputs.
      InputValues = new String[0];
      if (input_count > 0)
      {
         InputValues = new String[input_count];

         Console.WriteLine("\nEnter " + input_count +" input values:\n");

         for (cnt = 0; cnt < input_count; cnt++)
         {
            // The array index is 0-based and RCALC numbers from 1, hence cnt + 1.
            sliName = rc.InputName(cnt + 1);
            sliType = rc.InputTypeName(cnt + 1);
            Console.Write((cnt + 1) + "). " + sliName + " [" + sliType + "]: ");
            InputValues[cnt] = Console.ReadLine();
         }
      }

      Execute(rc, InputValues);
      Repcoder.exit();
    }
}
