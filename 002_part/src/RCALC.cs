/*
 * Wraps an integer handle to a native calculation object and forwards nearly every call to the
 * repcoder64 or repcoder32 binding, chosen again on each call by Repcoder.is64(). The constructor
 * allocates a handle or copies another instance's, and the finalizer frees it. Any non-positive
 * handle makes instance methods return a neutral default instead of calling native code.
 * Compiling, executing and reading inputs and outputs by number all act on that one handle, so
 * what the readers return depends on the earlier calls made on the same instance. Strings come
 * back in two steps: a length query, then a copy into a buffer sized from that length.
 */
using System;

class RCALC
{
    /// <summary>
    /// Native handle owned by this instance; a positive value means usable, and zero or negative is
    /// treated as absent by every guarded method, which then skips the native call.
    /// </summary>
    private int Handle;

    /// <summary>
    /// Allocates a fresh native object; if allocation yields a non-positive value, the instance
    /// stays inert rather than throwing.
    /// </summary>
    public RCALC() { if(Repcoder.is64()) Handle = repcoder64.rcalc_alloc_handle(); else Handle = repcoder32.rcalc_alloc_handle(); }
    /// <summary>
    /// Asks the native side for a separate handle copied from rc's, so the two instances are freed
    /// independently; a null rc throws NullReferenceException before any native call.
    /// </summary>
    public RCALC(RCALC rc) { if(Repcoder.is64()) Handle = repcoder64.rcalc_copy_handle(rc.Handle); else Handle = repcoder32.rcalc_copy_handle(rc.Handle); }
    /// <summary>
    /// Frees the handle only when it is positive, so an instance whose allocation or copy failed
    /// never passes an invalid handle to the free call.
    /// </summary>
    ~RCALC() { if(Handle > 0) { if(Repcoder.is64()) repcoder64.rcalc_free_handle(Handle); else Handle = repcoder32.rcalc_free_handle(Handle); } }

    /// <summary>
    /// Replaces this instance's native object with a copy of rc's, returning true only when the new
    /// handle is positive.
    /// </summary>
    public bool CopyFrom(RCALC rc)
    {
        int res;
        // Stops self-assignment, or two instances sharing a value, from freeing the very handle
        // that is about to be copied.
        if(Handle == rc.Handle) return false;

        if(Repcoder.is64()) {
            // Order matters: the current handle must be freed with result 1 before copying; a
            // failed free keeps the old handle and returns false, while a successful free followed
            // by a failed copy leaves Handle non-positive, after which every guarded method
            // returns its default.
            if(Handle > 0) { res =repcoder64.rcalc_free_handle(Handle); if(res == 1) { Handle = repcoder64.rcalc_copy_handle(rc.Handle); return Handle > 0; } else return false; } else return false;
        }
        else {
            if(Handle > 0) { res =repcoder32.rcalc_free_handle(Handle); if(res == 1) { Handle = repcoder32.rcalc_copy_handle(rc.Handle); return Handle > 0; } else return false; } else return false;
        }
    }

    /// <summary>
    /// Returns the raw value without any check, so callers may see 0 or a negative number.
    /// </summary>
    public int GetHandle() { return Handle; }

    /// <summary>
    /// Yields 0 when there is no handle; otherwise it passes through whatever integer the native
    /// state query returns.
    /// </summary>
    public int GetState() { if(Handle <= 0) return 0; if(Repcoder.is64()) return repcoder64.rcalc_get_state(Handle); else return repcoder32.rcalc_get_state(Handle); }
    /// <summary>
    /// Only a native result of exactly 1 counts as true; any other value, including other non-zero
    /// codes, gives false, and IsCompiled and IsExecuted below follow the same rule.
    /// </summary>
    public bool IsValid() { if(Handle <= 0) return false; if(Repcoder.is64()) return repcoder64.rcalc_is_valid(Handle) == 1?true:false; else return repcoder32.rcalc_is_valid(Handle) == 1?true:false; }
    public bool IsCompiled() { if(Handle <= 0) return false; if(Repcoder.is64()) return repcoder64.rcalc_is_compiled(Handle) == 1?true:false; else return repcoder32.rcalc_is_compiled(Handle) == 1?true:false; }
    public bool IsExecuted() { if(Handle <= 0) return false; if(Repcoder.is64()) return repcoder64.rcalc_is_executed(Handle) == 1?true:false; else return repcoder32.rcalc_is_executed(Handle) == 1?true:false; }

    /// <summary>
    /// The window handle is forwarded unchanged; without a valid handle the call is silently
    /// skipped.
    /// </summary>
    public void SetStatusWindow(IntPtr hStatWnd) { if(Handle <= 0) return; if(Repcoder.is64()) repcoder64.rcalc_set_status_window(Handle, hStatWnd); else repcoder32.rcalc_set_status_window(Handle, hStatWnd); }

    /// <summary>
    /// Sends the source text to the native compiler; true only when it returns 1, and false without
    /// a call when there is no handle.
    /// </summary>
    public bool Compile(string Source)
    {
        int res;

        if(Handle <= 0) return false;

        res = 0;
        if(Repcoder.is64())
            res = repcoder64.rcalc_compile(Handle, Source);
        else
            res = repcoder32.rcalc_compile(Handle, Source);

        return res == 1?true:false;
    }

    /// <summary>
    /// FileName and Format go to the native side unchanged; this wrapper does no validation of
    /// either.
    /// </summary>
    public bool CompileFile(string FileName, int Format)
    {
        int res;

        if(Handle <= 0) return false;

        res = 0;
        if(Repcoder.is64())
            res = repcoder64.rcalc_compile_file(Handle, FileName, Format);
        else
            res = repcoder32.rcalc_compile_file(Handle, FileName, Format);

        return res == 1?true:false;
    }

    /// <summary>
    /// The array length is passed next to the array, so the native side receives the count of
    /// values; a null array throws NullReferenceException only after the handle check passes.
    /// </summary>
    public bool Execute(string[] InputValues)
    {
        int res;

        if(Handle <= 0) return false;

        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_execute(Handle, InputValues.Length, InputValues);
        else
            res =repcoder32.rcalc_execute(Handle, InputValues.Length, InputValues);

        return res == 1?true:false;
    }

    /// <summary>
    /// Hands the native side one string with the values joined by Separator and leaves the
    /// splitting to it.
    /// </summary>
    public bool Execute(string InputValues, string Separator)
    {
        int res;

        if(Handle <= 0) return false;

        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_execute2(Handle, InputValues, Separator);
        else
            res =repcoder32.rcalc_execute2(Handle, InputValues, Separator);

        return res == 1?true:false;
    }

    /// <summary>
    /// Uses "###" as the separator, so "1###abc" carries the two values "1" and "abc" to the
    /// two-argument overload.
    /// </summary>
    public bool Execute(string InputValues)
    {
        return(Execute(InputValues, "###"));
    }

    /// <summary>
    /// Passes empty input and an empty separator, for runs that need no input values.
    /// </summary>
    public bool Execute()
    {
        return(Execute("", ""));
    }

    /// <summary>
    /// bCRLF becomes 1 or 0 and is passed to both the length query and the copy, so the two calls
    /// agree on the length being measured.
    /// </summary>
    public string CompiledText(bool bCRLF)
    {
        string Retval = "";

        char[] ch;
        int Length;
        int i, res, nCRLF;

        if(Handle <= 0) return Retval;

        nCRLF = bCRLF == true?1:0;

        Length = 0;
        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_compiled_text_len(Handle, nCRLF);
        else
            Length =repcoder32.rcalc_get_compiled_text_len(Handle, nCRLF);

        // A zero or negative length returns the empty string without allocating or copying.
        if(Length <= 0) return Retval;

        // Adds one slot beyond the reported length, and that full size is given to the copy call
        // as the buffer size.
        ch = new char[Length + 1];
        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_copy_compiled_text(Handle, nCRLF, ch, Length + 1);
        else
            res =repcoder32.rcalc_copy_compiled_text(Handle, nCRLF, ch, Length + 1);

        // A zero copy result means failure and falls through to the empty string.
        if(res != 0) {

            // Every '\0' in the buffer becomes a space before Trim, so a length of 5 with "ABC"
            // copied gives "ABC   " and then "ABC"; leading or trailing spaces in the real text
            // are trimmed as well, while inner nulls stay as spaces.
            for(i=0;i<Length+1;i++) if(ch[i] == '\0') ch[i] = ' ';
            Retval = new string(ch);

            return Retval.Trim();
        }
        return Retval;
    }

    /// <summary>
    /// Returns 0 both when there is no handle and when the native side reports no inputs.
    /// </summary>
    public int InputCount()
    {
        if(Handle <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_input_count(Handle);
        else
            return repcoder32.rcalc_get_input_count(Handle);
    }

    /// <summary>
    /// Numbers of zero or below return 0 before reaching native code, so the first input is number
    /// 1 as far as this wrapper allows.
    /// </summary>
    public int InputType(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_input_type(Handle, number);
        else
            return repcoder32.rcalc_get_input_type(Handle, number);
    }

    /// <summary>
    /// Same guards as InputType; the scale is returned as the native side gives it.
    /// </summary>
    public int InputTypeNumericScale(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_input_type_numscale(Handle, number);
        else
            return repcoder32.rcalc_get_input_type_numscale(Handle, number);
    }

    /// <summary>
    /// Follows the same length, Length+1 buffer, null-to-space and Trim steps as CompiledText,
    /// keyed by the input number.
    /// </summary>
    public string InputTypeName(int number)
    {
        string Retval = "";

        char[] ch;
        int Length;
        int i, res;

        if(Handle <= 0 || number <= 0) return Retval;

        Length = 0;
        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_input_type_name_len(Handle, number);
        else
            Length =repcoder32.rcalc_get_input_type_name_len(Handle, number);

        if(Length <= 0) return Retval;

        ch = new char[Length + 1];
        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_copy_input_type_name(Handle, number, ch, Length + 1);
        else
            res =repcoder32.rcalc_copy_input_type_name(Handle, number, ch, Length + 1);

        if(res != 0) {

            for(i=0;i<Length+1;i++) if(ch[i] == '\0') ch[i] = ' ';
            Retval = new string(ch);

            return Retval.Trim();
        }
        return Retval;
    }

    /// <summary>
    /// Same two-step string retrieval as InputTypeName, fetching the input's name.
    /// </summary>
    public string InputName(int number)
    {
        string Retval = "";

        char[] ch;
        int Length;
        int i, res;

        if(Handle <= 0 || number <= 0) return Retval;

        Length = 0;
        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_input_name_len(Handle, number);
        else
            Length =repcoder32.rcalc_get_input_name_len(Handle, number);

        if(Length <= 0) return Retval;

        ch = new char[Length + 1];
        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_copy_input_name(Handle, number, ch, Length + 1);
        else
            res =repcoder32.rcalc_copy_input_name(Handle, number, ch, Length + 1);

        if(res != 0) {

            for(i=0;i<Length+1;i++) if(ch[i] == '\0') ch[i] = ' ';
            Retval = new string(ch);

            return Retval.Trim();
        }
        return Retval;
    }

    /// <summary>
    /// Returns true rather than false when the handle or number is invalid, so an unusable slot
    /// reads as null.
    /// </summary>
    public bool InputIsNull(int number)
    {
        int res;

        if(Handle <= 0 || number <= 0) return true;

        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_isnull_input(Handle, number);
        else
            res =repcoder32.rcalc_isnull_input(Handle, number);

        return res == 1?true:false;
    }

    /// <summary>
    /// Same string retrieval pattern; an empty result can mean no handle, a bad number, a zero
    /// length or a failed copy.
    /// </summary>
    public string InputString(int number)
    {
        string Retval = "";

        char[] ch;
        int Length;
        int i, res;

        if(Handle <= 0 || number <= 0) return Retval;

        Length = 0;
        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_input_string_len(Handle, number);
        else
            Length =repcoder32.rcalc_get_input_string_len(Handle, number);

        if(Length <= 0) return Retval;

        ch = new char[Length + 1];
        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_copy_input_string(Handle, number, ch, Length + 1);
        else
            res =repcoder32.rcalc_copy_input_string(Handle, number, ch, Length + 1);

        if(res != 0) {

            for(i=0;i<Length+1;i++) if(ch[i] == '\0') ch[i] = ' ';
            Retval = new string(ch);

            return Retval.Trim();
        }
        return Retval;
    }

    /// <summary>
    /// 0 is both the default for a bad handle or number and a possible real value, so InputIsNull
    /// is the way to tell them apart.
    /// </summary>
    public double InputDouble(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_input_double(Handle, number);
        else
            return repcoder32.rcalc_get_input_double(Handle, number);
    }

    public int InputInt(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_input_int(Handle, number);
        else
            return repcoder32.rcalc_get_input_int(Handle, number);
    }

    /// <summary>
    /// Returns the native 64-bit value unchanged; the same 0 ambiguity as InputDouble applies, and
    /// InputTime below behaves alike.
    /// </summary>
    public long InputNumeric(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_input_numeric(Handle, number);
        else
            return repcoder32.rcalc_get_input_numeric(Handle, number);
    }

    public long InputTime(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_input_time(Handle, number);
        else
            return repcoder32.rcalc_get_input_time(Handle, number);
    }

    /// <summary>
    /// Returns 0 both when there is no handle and when the native side reports no outputs.
    /// </summary>
    public int OutputCount()
    {
        if(Handle <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_output_count(Handle);
        else
            return repcoder32.rcalc_get_output_count(Handle);
    }

    /// <summary>
    /// Output numbers follow the input rule: zero or below returns 0 without a native call.
    /// </summary>
    public int OutType(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_output_type(Handle, number);
        else
            return repcoder32.rcalc_get_output_type(Handle, number);
    }

    /// <summary>
    /// Returns the native text length for the output's type, or 0 when the guards fail.
    /// </summary>
    public int OutTypeTextLen(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_output_type_textlen(Handle, number);
        else
            return repcoder32.rcalc_get_output_type_textlen(Handle, number);
    }

    public int OutTypeNumericScale(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_output_type_numscale(Handle, number);
        else
            return repcoder32.rcalc_get_output_type_numscale(Handle, number);
    }

    /// <summary>
    /// Same two-step string retrieval as InputTypeName, applied to outputs.
    /// </summary>
    public string OutTypeName(int number)
    {
        string Retval = "";

        char[] ch;
        int Length;
        int i, res;

        if(Handle <= 0 || number <= 0) return Retval;

        Length = 0;
        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_output_type_name_len(Handle, number);
        else
            Length =repcoder32.rcalc_get_output_type_name_len(Handle, number);

        if(Length <= 0) return Retval;

        ch = new char[Length + 1];
        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_copy_output_type_name(Handle, number, ch, Length + 1);
        else
            res =repcoder32.rcalc_copy_output_type_name(Handle, number, ch, Length + 1);

        if(res != 0) {

            for(i=0;i<Length+1;i++) if(ch[i] == '\0') ch[i] = ' ';
            Retval = new string(ch);

            return Retval.Trim();
        }
        return Retval;
    }

    /// <summary>
    /// Same two-step string retrieval, returning the output's name.
    /// </summary>
    public string OutName(int number)
    {
        string Retval = "";

        char[] ch;
        int Length;
        int i, res;

        if(Handle <= 0 || number <= 0) return Retval;

        Length = 0;
        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_output_name_len(Handle, number);
        else
            Length =repcoder32.rcalc_get_output_name_len(Handle, number);

        if(Length <= 0) return Retval;

        ch = new char[Length + 1];
        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_copy_output_name(Handle, number, ch, Length + 1);
        else
            res =repcoder32.rcalc_copy_output_name(Handle, number, ch, Length + 1);

        if(res != 0) {

            for(i=0;i<Length+1;i++) if(ch[i] == '\0') ch[i] = ' ';
            Retval = new string(ch);

            return Retval.Trim();
        }
        return Retval;
    }

    /// <summary>
    /// As with InputIsNull, an invalid handle or number reports null (true).
    /// </summary>
    public bool OutIsNull(int number)
    {
        int res;

        if(Handle <= 0 || number <= 0) return true;

        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_isnull_output(Handle, number);
        else
            res =repcoder32.rcalc_isnull_output(Handle, number);

        return res == 1?true:false;
    }

    /// <summary>
    /// Same length-then-copy retrieval as InputString, for outputs.
    /// </summary>
    public string OutString(int number)
    {
        string Retval = "";

        char[] ch;
        int Length;
        int i, res;

        if(Handle <= 0 || number <= 0) return Retval;

        Length = 0;
        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_output_string_len(Handle, number);
        else
            Length =repcoder32.rcalc_get_output_string_len(Handle, number);

        if(Length <= 0) return Retval;

        ch = new char[Length + 1];
        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_copy_output_string(Handle, number, ch, Length + 1);
        else
            res =repcoder32.rcalc_copy_output_string(Handle, number, ch, Length + 1);

        if(res != 0) {

            for(i=0;i<Length+1;i++) if(ch[i] == '\0') ch[i] = ' ';
            Retval = new string(ch);

            return Retval.Trim();
        }
        return Retval;
    }

    /// <summary>
    /// 0 is returned for bad arguments and may also be a genuine result; check OutIsNull to tell
    /// them apart.
    /// </summary>
    public double OutDouble(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_output_double(Handle, number);
        else
            return repcoder32.rcalc_get_output_double(Handle, number);
    }

    public int OutInt(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_output_int(Handle, number);
        else
            return repcoder32.rcalc_get_output_int(Handle, number);
    }

    /// <summary>
    /// Forwards the native 64-bit value unchanged, and OutTime below does the same; both fall back
    /// to 0 on bad arguments.
    /// </summary>
    public long OutNumeric(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_output_numeric(Handle, number);
        else
            return repcoder32.rcalc_get_output_numeric(Handle, number);
    }

    public long OutTime(int number)
    {
        if(Handle <= 0 || number <= 0) return 0;

        if(Repcoder.is64())
            return repcoder64.rcalc_get_output_time(Handle, number);
        else
            return repcoder32.rcalc_get_output_time(Handle, number);
    }

    /// <summary>
    /// Static helpers need no instance or handle; each forwards the long value to the chosen
    /// binding and returns its int result unchanged, as do Month through Millisec below.
    /// </summary>
    static public int Year(long value)
    {
        return Repcoder.is64()==true?repcoder64.rcalc_get_year(value):repcoder32.rcalc_get_year(value);
    }

    static public int Month(long value)
    {
        return Repcoder.is64()==true?repcoder64.rcalc_get_month(value):repcoder32.rcalc_get_month(value);
    }

    static public int Day(long value)
    {
        return Repcoder.is64()==true?repcoder64.rcalc_get_day(value):repcoder32.rcalc_get_day(value);
    }

    static public int Hour(long value)
    {
        return Repcoder.is64()==true?repcoder64.rcalc_get_hour(value):repcoder32.rcalc_get_hour(value);
    }

    static public int Minute(long value)
    {
        return Repcoder.is64()==true?repcoder64.rcalc_get_minute(value):repcoder32.rcalc_get_minute(value);
    }

    static public int Second(long value)
    {
        return Repcoder.is64()==true?repcoder64.rcalc_get_second(value):repcoder32.rcalc_get_second(value);
    }

    static public int Millisec(long value)
    {
        return Repcoder.is64()==true?repcoder64.rcalc_get_millisec(value):repcoder32.rcalc_get_millisec(value);
    }

    /// <summary>
    /// Static and handle-free: reports true whenever the native side holds error text of positive
    /// length, whichever instance produced it.
    /// </summary>
    static public bool LastError()
    {
        int Length = 0;
        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_error_text_len();
        else
            Length =repcoder32.rcalc_get_error_text_len();

        return Length > 0?true:false;
    }

    /// <summary>
    /// hParent is forwarded unchanged; what is shown is left entirely to the native side.
    /// </summary>
    static public void ShowError(IntPtr hParent)
    {
        if(Repcoder.is64())
            repcoder64.rcalc_show_error(hParent);
        else
            repcoder32.rcalc_show_error(hParent);
    }

    /// <summary>
    /// Fetches the native error text with the same length query, Length+1 buffer, null-to-space
    /// replacement and Trim used by the instance string readers.
    /// </summary>
    static public string ErrorString()
    {
        int Length = 0;
        int i, res;

        string Retval = "";

        char[] ch;

        if(Repcoder.is64())
            Length =repcoder64.rcalc_get_error_text_len();
        else
            Length =repcoder32.rcalc_get_error_text_len();

        if(Length <= 0) return Retval;

        ch = new char[Length + 1];
        res = 0;
        if(Repcoder.is64())
            res =repcoder64.rcalc_copy_error_text(ch, Length + 1);
        else
            res =repcoder32.rcalc_copy_error_text(ch, Length + 1);

        // A zero copy result returns the empty string, the same value returned when no error text
        // exists.
        if(res != 0) {
            for(i=0;i<Length+1;i++) if(ch[i] == '\0') ch[i] = ' ';
            Retval = new string(ch);
            return Retval.Trim();
        }

        return Retval;
    }
}
