/*
 * Declares P/Invoke entry points into repcoder.dll as static extern methods, in two groups: repc_
 * functions, and rcalc_ functions, where every function other than rcalc_alloc_handle, the
 * error-text calls and the date-part getters takes an int calc_handle first. Strings and char
 * buffers are marshaled as UTF-16 wherever CharSet.Unicode is set, and flags travel as plain int.
 * Text leaves the DLL through paired calls: an int-returning _len function, then a _copy function
 * that fills a char array the caller allocates and passes together with its length.
 */
using System;
using System.Runtime.InteropServices; // for using DllImport

/// <summary>
/// No CallingConvention is set on any import, so each uses the platform default, which is stdcall
/// on 32-bit Windows, and the DLL exports must match it or the stack is left unbalanced on return.
/// Every EntryPoint repeats the export name, so a C# method can be renamed without breaking its
/// binding as long as EntryPoint keeps the export name.
/// </summary>
internal class repcoder32 {

    //** Repcoder interface to repcoder.dll

    [DllImport("repcoder.dll", EntryPoint = "repc_init")]
    public static extern int  repc_init();
    /// <summary>
    /// repcoder.dll is loaded on the first call to any of these methods, not when the class is
    /// loaded, so a missing DLL surfaces as DllNotFoundException at that first call.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_exit")]
    public static extern void repc_exit();
    /// <summary>
    /// The native side receives only pointers for pParamsNumbers and pParamsValues, so both arrays
    /// must hold at least nParams elements. Each string in the array is marshaled as a temporary
    /// UTF-16 copy that lives only for the duration of the call.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_open_report", CharSet = CharSet.Unicode)]
    public static extern int  repc_open_report(IntPtr hWnd, int bModal, string FormName, int RecordSeqNr,
            int nParams, int [] pParamsNumbers, string [] pParamsValues, int bParamsUpdate,
            int bRecNavigate, int bDesignMode, int bAllowDesign, int bAllowUpdate);
    /// <summary>
    /// Takes all parameters as the single Parameters string in place of the nParams and array pair
    /// used by repc_open_report.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_open_report2", CharSet = CharSet.Unicode)]
    public static extern int  repc_open_report2(IntPtr hWnd, int bModal, string FormName, int RecordSeqNr,
            string Parameters, int bParamsUpdate, int bRecNavigate, int bDesignMode,
            int bAllowDesign, int bAllowUpdate);
    [DllImport("repcoder.dll", EntryPoint = "repc_call_report", CharSet = CharSet.Unicode)]
    public static extern int  repc_call_report(IntPtr hWnd, int bModal, string FormName, int bDesignMode);
    /// <summary>
    /// Has the same array rule as repc_open_report: nParams must not exceed the length of either
    /// array.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_call_report_param", CharSet = CharSet.Unicode)]
    public static extern int  repc_call_report_param(IntPtr hWnd, int bModal, string FormName, int bDesignMode,
                                                     int nParams, int [] pParamsNumbers, string [] pParamsValues, int bParamsUpdate);
    /// <summary>
    /// Uses the single-string form of the parameters, like repc_open_report2.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_call_report_param2", CharSet = CharSet.Unicode)]
    public static extern int  repc_call_report_param2(IntPtr hWnd, int bModal, string FormName, int bDesignMode,
                                                     string Parameters, int bParamsUpdate);
    [DllImport("repcoder.dll", EntryPoint = "repc_explorer", CharSet = CharSet.Unicode)]
    public static extern void repc_explorer(IntPtr hWnd, int bModal, string Dir, int bDesign, int bResultOnly);
    /// <summary>
    /// Carries the same nParams and parallel-array triple as the report calls above, so the same
    /// length rule applies.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_explorer_param", CharSet = CharSet.Unicode)]
    public static extern void repc_explorer_param(IntPtr hWnd, int bModal, string Dir, int bDesign, int bResultOnly,
                                                  int nParams, int[] pParamsNumbers, string[] pParamsValues, 
                                                  int bParamsUpdate);
    [DllImport("repcoder.dll", EntryPoint = "repc_get_report_desc_len", CharSet = CharSet.Unicode)]
    public static extern int  repc_get_report_desc_len(string FormName);
    /// <summary>
    /// The char array is pinned because char is two bytes under CharSet.Unicode, so the DLL writes
    /// straight into the managed buffer. Without CharSet.Unicode, char would marshal as one-byte
    /// ANSI, the array would be sent as a one-way copy, and the filled text would never reach the
    /// caller. len must not exceed buf.Length, or the DLL can write past the array.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_get_report_desc", CharSet = CharSet.Unicode)]
    public static extern int  repc_get_report_desc(string FormName, char [] buf, int len);
    [DllImport("repcoder.dll", EntryPoint = "repc_get_open_count")]
    public static extern int  repc_get_open_count();
    [DllImport("repcoder.dll", EntryPoint = "repc_can_exit")]
    public static extern int  repc_can_exit();
    /// <summary>
    /// These setters return void, so the DLL gives no status back for them.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_set_user", CharSet = CharSet.Unicode)]
    public static extern void repc_set_user(string User);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_pass", CharSet = CharSet.Unicode)]
    public static extern void repc_set_pass(string Pass);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_role", CharSet = CharSet.Unicode)]
    public static extern void repc_set_role(string Role);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_charset", CharSet = CharSet.Unicode)]
    public static extern void repc_set_charset(string CharSet);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_logo", CharSet = CharSet.Unicode)]
    public static extern void repc_set_logo(string szLogo, int bReplace);
    [DllImport("repcoder.dll", EntryPoint = "repc_get_demo")]
    public static extern int  repc_get_demo();
    [DllImport("repcoder.dll", EntryPoint = "repc_set_demo")]
    public static extern int  repc_set_demo(int bDemo);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_bde_netdir", CharSet = CharSet.Unicode)]
    public static extern void repc_set_bde_netdir(string dir);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_fbclient_thread_safe")]
    public static extern void repc_set_fbclient_thread_safe(int bSafe);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_ibclient_thread_safe")]
    public static extern void repc_set_ibclient_thread_safe(int bSafe);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_dialog_fonts")]
    public static extern void repc_set_dialog_fonts(int Type);
    [DllImport("repcoder.dll", EntryPoint = "repc_set_user_interface_lang")]
    public static extern void repc_set_user_interface_lang(int Lang);
    /// <summary>
    /// ErrorBuf is an output buffer filled in place like the other char arrays here, and
    /// ErrorBufLen must not exceed ErrorBuf.Length.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_create_result", CharSet = CharSet.Unicode)]
    public static extern int  repc_create_result(string FormName, string ResultName, string ResultDesc,
                                                 char [] ErrorBuf, int ErrorBufLen);
    /// <summary>
    /// Combines the parameter triple with the error buffer, so both length rules apply to the same
    /// call.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_create_result_param", CharSet = CharSet.Unicode)]
    public static extern int  repc_create_result_param(string FormName, string ResultName, string ResultDesc,
                                                 int nParams, int [] pParamsNumbers, string [] pParamsValues,
                                                 char [] ErrorBuf, int ErrorBufLen);
    /// <summary>
    /// Each of the eight string arguments is marshaled as a temporary UTF-16 copy valid only during
    /// the call.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "repc_admin_setup", CharSet = CharSet.Unicode)]
    public static extern int  repc_admin_setup(int bInterBase, string ConnString, string User, string Pass,
                                               string ProjectName, string DbName, string DbLogin, string DbPass,
                                               string DbRole, int bVerify, int bShowErrorMess);


    //* rcalc interface to repcoder.dll

    [DllImport("repcoder.dll", EntryPoint = "rcalc_alloc_handle")]
    public static extern int  rcalc_alloc_handle();
    /// <summary>
    /// calc_handle is a plain int rather than a SafeHandle, so the int itself carries no finalizer,
    /// and releasing a handle is left to explicit rcalc_free_handle calls.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_handle")]
    public static extern int  rcalc_copy_handle(int calc_handle);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_free_handle")]
    public static extern int  rcalc_free_handle(int calc_handle);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_state")]
    public static extern int  rcalc_get_state(int calc_handle);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_is_valid")]
    public static extern int  rcalc_is_valid(int calc_handle);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_is_compiled")]
    public static extern int  rcalc_is_compiled(int calc_handle);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_is_executed")]
    public static extern int  rcalc_is_executed(int calc_handle);
    /// <summary>
    /// IntPtr matches the native pointer width on both 32-bit and 64-bit processes, which an int
    /// window handle would not.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_set_status_window")]
    public static extern void rcalc_set_status_window(int calc_handle, IntPtr hStatWnd);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_compile", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_compile(int calc_handle, string Source);
    /// <summary>
    /// Takes a path string plus an int Format, whereas rcalc_compile takes the source text itself.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_compile_file", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_compile_file(int calc_handle, string Source, int Format);
    /// <summary>
    /// The DLL gets only a pointer for pInputValues, so nInput must not exceed the array length.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_execute", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_execute(int calc_handle, int nInput, string [] pInputValues);
    /// <summary>
    /// Takes the input values and the separator as two separate UTF-16 strings, so a
    /// multi-character separator can be passed.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_execute2", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_execute2(int calc_handle, string InputValues, string Separator);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_count")]
    public static extern int  rcalc_get_input_count(int calc_handle);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_count")]
    public static extern int  rcalc_get_output_count(int calc_handle);
    /// <summary>
    /// Both this call and the copy below take bCRLF, so a buffer sized here is paired with a copy
    /// made using the same flag value.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_compiled_text_len")]
    public static extern int  rcalc_get_compiled_text_len(int calc_handle, int bCRLF);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_compiled_text", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_copy_compiled_text(int calc_handle, int bCRLF, char [] buf, int len);
    /// <summary>
    /// Inputs and outputs are each addressed by an int number, and this paired input and output
    /// layout repeats for every getter down to the time functions.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_isnull_input")]
    public static extern int  rcalc_isnull_input(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_isnull_output")]
    public static extern int  rcalc_isnull_output(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_type")]
    public static extern int  rcalc_get_input_type(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_type")]
    public static extern int  rcalc_get_output_type(int calc_handle, int number);
    /// <summary>
    /// Returns a plain int for the given item, like the numscale getters below.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_type_textlen")]
    public static extern int  rcalc_get_output_type_textlen(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_type_numscale")]
    public static extern int  rcalc_get_input_type_numscale(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_type_numscale")]
    public static extern int  rcalc_get_output_type_numscale(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_type_name_len")]
    public static extern int  rcalc_get_input_type_name_len(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_type_name_len")]
    public static extern int  rcalc_get_output_type_name_len(int calc_handle, int number);
    /// <summary>
    /// The copy functions for type names, names and strings all use the same pinned char-buffer
    /// rule as repc_get_report_desc.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_input_type_name", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_copy_input_type_name(int calc_handle, int number, char [] buf, int len);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_output_type_name", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_copy_output_type_name(int calc_handle, int number, char [] buf, int len);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_name_len")]
    public static extern int  rcalc_get_input_name_len(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_name_len")]
    public static extern int  rcalc_get_output_name_len(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_input_name", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_copy_input_name(int calc_handle, int number, char [] buf, int len);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_output_name", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_copy_output_name(int calc_handle, int number, char [] buf, int len);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_string_len")]
    public static extern int  rcalc_get_input_string_len(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_string_len")]
    public static extern int  rcalc_get_output_string_len(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_input_string", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_copy_input_string(int calc_handle, int number, char [] buf, int len);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_output_string", CharSet = CharSet.Unicode)]
    public static extern int  rcalc_copy_output_string(int calc_handle, int number, char [] buf, int len);
    /// <summary>
    /// double is returned by value, so no buffer is involved, unlike the text functions.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_double")]
    public static extern double rcalc_get_input_double(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_double")]
    public static extern double rcalc_get_output_double(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_int")]
    public static extern int  rcalc_get_input_int(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_int")]
    public static extern int  rcalc_get_output_int(int calc_handle, int number);
    /// <summary>
    /// The numeric and time getters return a 64-bit long on every platform, matching a native
    /// 64-bit integer.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_numeric")]
    public static extern long rcalc_get_input_numeric(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_numeric")]
    public static extern long rcalc_get_output_numeric(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_input_time")]
    public static extern long rcalc_get_input_time(int calc_handle, int number);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_output_time")]
    public static extern long rcalc_get_output_time(int calc_handle, int number);

    /// <summary>
    /// The error-text calls take no handle, so the text they return is not selected per calculator.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_error_text_len")]
    public static extern int   rcalc_get_error_text_len();
    /// <summary>
    /// Fills buf in place under the same pinning and length rules as the other copy functions.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_copy_error_text", CharSet = CharSet.Unicode)]
    public static extern int   rcalc_copy_error_text(char [] buf, int len);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_show_error")]
    public static extern void  rcalc_show_error(IntPtr hWnd);

    /// <summary>
    /// The date-part getters take the same 64-bit type that rcalc_get_input_time and
    /// rcalc_get_output_time return, and they need no calc_handle.
    /// </summary>
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_year")]
    public static extern int rcalc_get_year(long value);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_month")]
    public static extern int rcalc_get_month(long value);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_day")]
    public static extern int rcalc_get_day(long value);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_hour")]
    public static extern int rcalc_get_hour(long value);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_minute")]
    public static extern int rcalc_get_minute(long value);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_second")]
    public static extern int rcalc_get_second(long value);
    [DllImport("repcoder.dll", EntryPoint = "rcalc_get_millisec")]
    public static extern int rcalc_get_millisec(long value);
}
