using System;

/// <summary>
/// Declares the entry points of the 64-bit engine. Every string-taking import uses CharSet.Unicode,
/// so strings and char buffers cross as UTF-16. A 64-bit process can load only this library, which
/// is why Repcoder picks the class at run time.
/// </summary>
class repcoder64
{
    // Initialization of Reportcoder API
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_init")]
    public static extern int repc_init();

    // Finalization of Reportcoder API
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_exit")]
    public static extern void repc_exit();

    // Open report in while or asynchronously
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_open_report",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_open_report( IntPtr hWnd, int bModal, string FormName, int RecordSeqNr, int nParams, 
                     int[] pParamsNumbers, string[] pParamsValues, int bParamsUpdate, int bRecNavigate, int bDesignMode, 
                     int bAllowDesign, int bAllowUpdate );

    // Open report in while or asynchronously
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_open_report2",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_open_report2(IntPtr hWnd, int bModal, string FormName, int RecordSeqNr, string Parameters,
                     int bParamsUpdate, int bRecNavigate, int bDesignMode, int bAllowDesign, int bAllowUpdate);

    // Call report (synchronously or asynchonously)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_call_report",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_call_report( IntPtr hWnd, int bModal, string FormName, int bDesignMode );

    // Call report (synchronously or asynchonously) with input parameters
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_call_report_param",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_call_report_param( IntPtr hWnd, int bModal, string FormName, int bDesignMode, 
                                                    int nParams, int[] pParamsNumbers, string[] pParamsValues,
                                                    int bParamsUpdate );

    // Call report (synchronously or asynchonously) with input parameters
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_call_report_param2",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_call_report_param2( IntPtr hWnd, int bModal, string FormName, int bDesignMode, 
                                                    string Parameters, int bParamsUpdate );


    // Open report explorer
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_explorer",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void repc_explorer(IntPtr hWnd, int bModal, string Dir, int bDesign, int bResultOnly);

    // Open report explorer with input parameters
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_explorer_param",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void repc_explorer_param(IntPtr hWnd, int bModal, string Dir, int bDesign, int bResultOnly, 
                                                    int nParams, int[] pParamsNumbers, string[] pParamsValues,
                                                    int bParamsUpdate);

    // Get report description length
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_get_report_desc_len",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_get_report_desc_len(string FormName);

    // Get report description
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_get_report_desc",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_get_report_desc(string FormName, char[] buf, int len);

    // Get count of report, which are called now
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_get_open_count")]
    public static extern int repc_get_open_count();

    // Check, can exit from the main application (if the count of asynchonous reports is equal to zero)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_can_exit")]
    public static extern int repc_can_exit();

    // Set user
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_user",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void repc_set_user(string User);

    // Set password
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_pass",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void repc_set_pass(string Pass);

    // Set role (for some databases)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_role",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void repc_set_role(string Role);

    // Set default connection default for interbase databases
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_charset",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void repc_set_charset(string CharSet);

    // Set own logo file
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_logo",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void repc_set_logo(string szLogo, int bReplace);

    // Get demo status
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_get_demo")]
    public static extern int repc_get_demo();

    // Set demo status 
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_demo")]
    public static extern int repc_set_demo(int bDemo);

    // Set net directory for BDE
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_bde_netdir",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void repc_set_bde_netdir(string dir);

    // Set flag, thread_safe for the firebird client library
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_fbclient_thread_safe")]
    public static extern void repc_set_fbclient_thread_safe( int bSafe );

    // Set flag, thread_safe for the interbase client library
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_ibclient_thread_safe")]
    public static extern void repc_set_ibclient_thread_safe( int bSafe );

    // Set report dialog Type
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_dialog_fonts")]
    public static extern void repc_set_dialog_fonts(int Type);

    // Set default user interface language (user_ulang.ini)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_set_user_interface_lang")]
    public static extern void repc_set_user_interface_lang(int Lang);

    // User can create explicit result to open
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_create_result",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_create_result(string FormName, string ResultName, string ResultDesc, char[] ErrorBuf,
                    int ErrorBufLen);

    // User can create explicit result with input parameters
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_create_result_param",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_create_result_param(string FormName, string ResultName, string ResultDesc, 
                                                     int nParams, int[] pParamsNumbers, string[] pParamsValues, 
                                                     char[] ErrorBuf, int ErrorBufLen);

    /// <summary>
    /// Sets up administration for a project. The connection, login and database values are passed
    /// through unchanged, and the int flags are 0 or 1 as built by Repcoder.admin_setup.
    /// </summary>
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="repc_admin_setup",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int repc_admin_setup(int bInterBase, string ConnString, string User, string Pass, 
                                             string ProjectName, string DbName, string DbLogin, string DbPass, 
                                             string DbRole, int bVerify, int bShowErrorMess);

    // Alloc handle of the calc procedure
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_alloc_handle")]
    public static extern int rcalc_alloc_handle();

    // Copy handle of the calc procedure
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_handle")]
    public static extern int rcalc_copy_handle(int calc_handle);

    // Free calc procedure
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_free_handle")]
    public static extern int rcalc_free_handle(int calc_handle);

    // Get calc procedure state
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_state")]
    public static extern int rcalc_get_state(int calc_handle);

    // Check, whether the calc procedure is valid
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_is_valid")]
    public static extern int rcalc_is_valid(int calc_handle);

    // Check, whether the calc procedure is compiled
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_is_compiled")]
    public static extern int rcalc_is_compiled(int calc_handle);

    // Check, whether the calc procedure is already executed
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_is_executed")]
    public static extern int rcalc_is_executed(int calc_handle);

    // Set window, wich displays status of the calc procedure during compiling and executing (optional)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_set_status_window")]
    public static extern void rcalc_set_status_window(int calc_handle, IntPtr hStatWnd);

    // Compile source text of the calc procedure
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_compile",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_compile(int calc_handle, string Source);

    // Compile source file of the calc procedure
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_compile_file",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_compile_file(int calc_handle, string Source, int Format);

    // Execute calc procedure (synchronously) with input parameters
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_execute",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_execute(int calc_handle, int nInput, string[] pInputValues);

    // Execute calc procedure (synchronously) with input parameters
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_execute2",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_execute2(int calc_handle, string InputValues, string Separator );

    // Get count of the input parameters
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_count")]
    public static extern int rcalc_get_input_count(int calc_handle);

    // Get count of the output parameters
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_count")]
    public static extern int rcalc_get_output_count(int calc_handle);

    // Get length of the compiled source code
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_compiled_text_len")]
    public static extern int rcalc_get_compiled_text_len(int calc_handle, int bCRLF);

    // Copy compiled source code to buffer
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_compiled_text",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_copy_compiled_text(int calc_handle, int bCRLF, char[] buf, int len);

    // Check, whether the input value is null
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_isnull_input")]
    public static extern int rcalc_isnull_input(int calc_handle, int number);

    // Check, whether the output value is null
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_isnull_output")]
    public static extern int rcalc_isnull_output(int calc_handle, int number);

    // Get type of the input parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_type")]
    public static extern int rcalc_get_input_type(int calc_handle, int number);

    // Get type of the output parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_type")]
    public static extern int rcalc_get_output_type(int calc_handle, int number);

    // Get text length of the output parameter type
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_type_textlen")]
    public static extern int rcalc_get_output_type_textlen(int calc_handle, int number);

    // Get numeric scale of the input parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_type_numscale")]
    public static extern int rcalc_get_input_type_numscale(int calc_handle, int number);

    // Get numeric scale of the output parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_type_numscale")]
    public static extern int rcalc_get_output_type_numscale(int calc_handle, int number);

    // Get length of the type name of the input parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_type_name_len")]
    public static extern int rcalc_get_input_type_name_len(int calc_handle, int number);

    // Get length of the type name of the output parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_type_name_len")]
    public static extern int rcalc_get_output_type_name_len(int calc_handle, int number);

    // Get type name of the input parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_input_type_name",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_copy_input_type_name(int calc_handle, int number, char[] buf, int len);

    // Get type name of the output parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_output_type_name",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_copy_output_type_name(int calc_handle, int number, char[] buf, int len);

    // Get length of the input parameter name
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_name_len")]
    public static extern int rcalc_get_input_name_len(int calc_handle, int number);

    // Get length of the output parameter name
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_name_len")]
    public static extern int rcalc_get_output_name_len(int calc_handle, int number);

    // Get name of the input parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_input_name",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_copy_input_name(int calc_handle, int number, char[] buf, int len);

    // Get name of the output parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_output_name",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_copy_output_name(int calc_handle, int number, char[] buf, int len);

    // Get length of the input string
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_string_len")]
    public static extern int rcalc_get_input_string_len(int calc_handle, int number);

    // Get length of the output string
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_string_len")]
    public static extern int rcalc_get_output_string_len(int calc_handle, int number);

    // Get value of the input string
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_input_string",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_copy_input_string(int calc_handle, int number, char[] buf, int len);

    // Get value of the output string
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_output_string",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_copy_output_string(int calc_handle, int number, char[] buf, int len);

    // Get value of the input floating point parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_double")]
    public static extern double rcalc_get_input_double(int calc_handle, int number);

    // Get value of the output floating point parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_double")]
    public static extern double rcalc_get_output_double(int calc_handle, int number);

    // Get value of the input integer parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_int")]
    public static extern int rcalc_get_input_int(int calc_handle, int number);

    // Get value of the output integer parameter
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_int")]
    public static extern int rcalc_get_output_int(int calc_handle, int number);

    // Get value of the input numeric parameter (64 bit)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_numeric")]
    public static extern Int64 rcalc_get_input_numeric(int calc_handle, int number);

    // Get value of the output numeric parameter (64 bit)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_numeric")]
    public static extern Int64 rcalc_get_output_numeric(int calc_handle, int number);

    // Get value of the input time parameter (64 bit)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_input_time")]
    public static extern Int64 rcalc_get_input_time(int calc_handle, int number);

    // Get value of the output time parameter (64 bit)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_output_time")]
    public static extern Int64 rcalc_get_output_time(int calc_handle, int number);

    // Length of the error text (if rcalc_compile or rcalc_execute return zero)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_error_text_len")]
    public static extern int rcalc_get_error_text_len();

    // Get error text (if rcalc_compile or rcalc_execute return zero)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_copy_error_text",
        CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int rcalc_copy_error_text(char[] buf, int len);

    // Show error message (caused by rcalc_compile or rcalc_execute )
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_show_error")]
    public static extern void rcalc_show_error(IntPtr hWnd);

    // Get year of the DATETIME parameter (input or output)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_year")]
    public static extern int rcalc_get_year(Int64 value);

    // Get month of the DATETIME parameter (input or output)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_month")]
    public static extern int rcalc_get_month(Int64 value);

    // Get day of the DATETIME parameter (input or output)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_day")]
    public static extern int rcalc_get_day(Int64 value);

    // Get hour of the DATETIME parameter (input or output)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_hour")]
    public static extern int rcalc_get_hour(Int64 value);

    // Get minute of the DATETIME parameter (input or output)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_minute")]
    public static extern int rcalc_get_minute(Int64 value);

    // Get second of the DATETIME parameter (input or output)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_second")]
    public static extern int rcalc_get_second(Int64 value);

    // Get millisecond of the DATETIME parameter (input or output)
    [System.Runtime.InteropServices.DllImport ("repcoder64.dll", EntryPoint="rcalc_get_millisec")]
    public static extern int rcalc_get_millisec(Int64 value);
}

/// <summary>
/// Wrapper that converts bool flags to the 0/1 ints the engine expects and sends each call to the
/// 32-bit or 64-bit import class to match the process. Native results equal to 1 are reported as
/// true; every other value is false.
/// </summary>
class Repcoder
{
    /// <summary>
    /// A pointer size of 8 bytes means a 64-bit process, and calling into the 32-bit library there
    /// would fail to load. The check is repeated on every call instead of being cached.
    /// </summary>
    public static bool is64()
    {
        // Under AnyCPU this follows how the process was actually launched, not the machine, so a
        // 32-bit process on a 64-bit system uses the 32-bit engine.
        return IntPtr.Size == 8;
    }

    // Initialization of Reportcoder API
    public static bool init()
    {
        int ret = 0;

        if( is64() )
            ret = repcoder64.repc_init();
        else
            ret = repcoder32.repc_init();
        // Only an exact 1 counts as success; zero and any other code give false.
        return ret == 1;
    }

    // Finalization of Reportcoder API
    public static void exit()
    {
        // Goes to the same library that init chose, because the pointer size cannot change during
        // the life of the process.
        if( is64() )
            repcoder64.repc_exit();
        else
            repcoder32.repc_exit();
    }

    // Open report in while or asynchronously
    public static bool open_report(IntPtr hWnd, bool bModal, string FormName, int RecordSeqNr, int[] pParamsNumbers,
                                   string[] pParamsValues, bool bParamsUpdate, bool bRecNavigate, bool bDesignMode, 
                                   bool bAllowDesign, bool bAllowUpdate)
    {
        int nModal = bModal ? 1 : 0;
        int nParamsUpdate = bParamsUpdate ? 1 : 0;
        int nRecNavigate = bRecNavigate ? 1 : 0;
        int nDesignMode = bDesignMode ? 1 : 0;
        int nAllowDesign = bAllowDesign ? 1 : 0;
        int nAllowUpdate = bAllowUpdate ? 1 : 0;
        // The count passed to the engine is the shorter of the two arrays, so extra numbers or
        // extra values are ignored and never read past. Either array being null throws a
        // NullReferenceException before any native call is made.
        int nParams = pParamsNumbers.Length;
        if( pParamsValues.Length < nParams ) nParams = pParamsValues.Length;
        int ret = 0;

        if( is64() )
            ret = repcoder64.repc_open_report(hWnd, nModal, FormName, RecordSeqNr, nParams, 
                                 pParamsNumbers, pParamsValues, nParamsUpdate, nRecNavigate, nDesignMode, 
                                 nAllowDesign, nAllowUpdate);
        else
            ret = repcoder32.repc_open_report(hWnd, nModal, FormName, RecordSeqNr, nParams, 
                                 pParamsNumbers, pParamsValues, nParamsUpdate, nRecNavigate, nDesignMode, 
                                 nAllowDesign, nAllowUpdate);
        // Only an exact 1 from the engine is reported as success.
        return ret == 1;
    }

    // Open report in while or asynchronously
    public static bool open_report2(IntPtr hWnd, bool bModal, string FormName, int RecordSeqNr, string Parameters,
                                   bool bParamsUpdate, bool bRecNavigate, bool bDesignMode, bool bAllowDesign, bool bAllowUpdate)
    {
        int nModal = bModal ? 1 : 0;
        int nParamsUpdate = bParamsUpdate ? 1 : 0;
        int nRecNavigate = bRecNavigate ? 1 : 0;
        int nDesignMode = bDesignMode ? 1 : 0;
        int nAllowDesign = bAllowDesign ? 1 : 0;
        int nAllowUpdate = bAllowUpdate ? 1 : 0;
        int ret = 0;

        if( is64() )
        {
            ret = repcoder64.repc_open_report2(hWnd, nModal, FormName, RecordSeqNr, Parameters, nParamsUpdate, nRecNavigate, nDesignMode, 
                                 nAllowDesign, nAllowUpdate);
        }
        else
        {
            ret = repcoder32.repc_open_report2(hWnd, nModal, FormName, RecordSeqNr, Parameters, nParamsUpdate, nRecNavigate, nDesignMode, 
                                 nAllowDesign, nAllowUpdate);
        }
        return ret == 1;
    }

    // Call report (synchronously or asynchonously)
    public static bool call_report(IntPtr hWnd, bool bModal, string FormName, bool bDesignMode)
    {
        int nModal = bModal ? 1 : 0;
        int nDesignMode = bDesignMode ? 1 : 0;
        int ret = 0;

        if( is64() )
        {
            ret = repcoder64.repc_call_report(hWnd, nModal, FormName, nDesignMode);
        }
        else
        {
            ret = repcoder32.repc_call_report(hWnd, nModal, FormName, nDesignMode);
        }
        return ret == 1;
    }

    // Call report (synchronously or asynchonously) with input parameters
    public static bool call_report_param(IntPtr hWnd, bool bModal, string FormName, bool bDesignMode, 
                                         int[] pParamsNumbers, string[] pParamsValues, bool bParamsUpdate)
    {
        int nModal = bModal ? 1 : 0;
        int nParamsUpdate = bParamsUpdate ? 1 : 0;
        int nDesignMode = bDesignMode ? 1 : 0;
        // The count is clamped to the shorter array, as in open_report. With two numbers and three
        // values, only two pairs are sent.
        int nParams = pParamsNumbers.Length;
        if( pParamsValues.Length < nParams ) nParams = pParamsValues.Length;
        int ret = 0;

        if( is64() )
        {
            ret = repcoder64.repc_call_report_param(hWnd, nModal, FormName, nDesignMode, 
                                                nParams, pParamsNumbers, pParamsValues, nParamsUpdate);
        }
        else
        {
            ret = repcoder32.repc_call_report_param(hWnd, nModal, FormName, nDesignMode, 
                                                nParams, pParamsNumbers, pParamsValues, nParamsUpdate);
        }
        return ret == 1;
    }

    // Call report (synchronously or asynchonously) with input parameters
    public static bool call_report_param2( IntPtr hWnd, bool bModal, string FormName, bool bDesignMode, 
                                                    string Parameters, bool bParamsUpdate ) 
    {
        int nModal = bModal ? 1 : 0;
        int nParamsUpdate = bParamsUpdate ? 1 : 0;
        int nDesignMode = bDesignMode ? 1 : 0;
        int ret = 0;

        if( is64() )
        {
            ret = repcoder64.repc_call_report_param2(hWnd, nModal, FormName, nDesignMode, Parameters, nParamsUpdate );
        }
        else
        {
            ret = repcoder32.repc_call_report_param2(hWnd, nModal, FormName, nDesignMode, Parameters, nParamsUpdate );
        }
        return ret == 1;
    }

    // Open report explorer
    public static void explorer(IntPtr hWnd, bool bModal, string Dir, bool bDesign, bool bResultOnly)
    {
        int nModal = bModal ? 1 : 0;
        int nDesign = bDesign ? 1 : 0;
        int nResultOnly = bResultOnly ? 1 : 0;

        if( is64() )
            repcoder64.repc_explorer(hWnd, nModal, Dir, nDesign, nResultOnly);
        else
            repcoder32.repc_explorer(hWnd, nModal, Dir, nDesign, nResultOnly);
    }

    // Open report explorer with input parameters
    public static void explorer_param(IntPtr hWnd, bool bModal, string Dir, bool bDesign, bool bResultOnly, 
                                            int[] pParamsNumbers, string[] pParamsValues, bool bParamsUpdate)
    {
        int nModal = bModal ? 1 : 0;
        int nDesign = bDesign ? 1 : 0;
        int nResultOnly = bResultOnly ? 1 : 0;
        int nParamsUpdate = bParamsUpdate ? 1 : 0;
        // The count is clamped to the shorter array so the engine never indexes past either one.
        // Both arrays must be non-null.
        int nParams = pParamsNumbers.Length;
        if( pParamsValues.Length < nParams ) nParams = pParamsValues.Length;

        if( is64() )
        {
            repcoder64.repc_explorer_param(hWnd, nModal, Dir, nDesign, nResultOnly, 
                                            nParams, pParamsNumbers, pParamsValues, nParamsUpdate);
        }
        else
        {
            repcoder32.repc_explorer_param(hWnd, nModal, Dir, nDesign, nResultOnly, 
                                            nParams, pParamsNumbers, pParamsValues, nParamsUpdate);
        }
    }

    // Get report description
    public static string get_report_desc(string FormName)
    {
        int len = 0;

        if( is64() )
            len = repcoder64.repc_get_report_desc_len(FormName);
        else
            len = repcoder32.repc_get_report_desc_len(FormName);
        // The empty string is the result for both no description and a failed copy, so callers
        // cannot tell the two apart.
        string ret = "";
        // A zero or negative length means there is no description to read, so the second native
        // call is skipped and an empty string is returned.
        if( len <= 0 ) return ret;
        // The buffer gets one slot more than the reported length so the native side has room for a
        // terminating zero; the same len+1 is passed as the capacity. For a description of 40
        // characters the buffer holds 41.
        char[] buf = new char[len+1];
        int r = 0;

        if( is64() )
        {
            r = repcoder64.repc_get_report_desc(FormName, buf, len+1);
        }
        else
        {
            r = repcoder32.repc_get_report_desc(FormName, buf, len+1);
        }
        // A zero return from the native copy yields an empty string, even though a positive length
        // was reported.
        if( r != 0 )
        {
            // Zero characters, including the terminator and anything after it, become spaces and
            // the whole string is trimmed. The result therefore has no embedded nulls, but it also
            // loses any leading or trailing spaces the description itself had.
            for( int i = 0; i < len+1; i++ )
                if( buf[i] == 0 )
                    buf[i] = ' ';
            ret = new string(buf);
            return ret.Trim();
        }
        else
            return ret;
    }

    // Get count of report, which are called now
    public static int get_open_count()
    {
        if( is64() )
            return repcoder64.repc_get_open_count();
        else
            return repcoder32.repc_get_open_count();
    }

    // Check, can exit from the main application
    // (if the count of asynchonous reports is equal to zero)
    public static bool can_exit()
    {
        int r = 0;

        if( is64() )
            r = repcoder64.repc_can_exit();
        else
            r = repcoder32.repc_can_exit();
        // True only when the engine reports exactly 1, meaning no reports are still open
        // asynchronously.
        return r == 1;
    }

    // Set user
    public static void set_user(string User)
    {
        if( is64() )
            repcoder64.repc_set_user(User);
        else
            repcoder32.repc_set_user(User);
    }

    // Set password
    public static void set_pass(string Pass)
    {
        if( is64() )
            repcoder64.repc_set_pass(Pass);
        else
            repcoder32.repc_set_pass(Pass);
    }

    // Set role (for some databases)
    public static void set_role(string Role)
    {
        if( is64() )
            repcoder64.repc_set_role(Role);
        else
            repcoder32.repc_set_role(Role);
    }

    // Set default connection default for interbase databases
    public static void set_charset(string CharSet)
    {
        if( is64() )
            repcoder64.repc_set_charset(CharSet);
        else
            repcoder32.repc_set_charset(CharSet);
    }

    // Set own logo file
    public static void set_logo(string Logo, bool bReplace)
    {
        int nReplace = bReplace ? 1 : 0;

        if( is64() )
            repcoder64.repc_set_logo(Logo, nReplace);
        else
            repcoder32.repc_set_logo(Logo, nReplace);
    }

    // Get demo status
    public static bool get_demo()
    {
        int r = 0;

        if( is64() )
            r = repcoder64.repc_get_demo();
        else
            r = repcoder32.repc_get_demo();
        // Any value other than 1, including error codes, is read as demo mode being off.
        return r == 1;
    }

    // Set demo status 
    public static bool set_demo(bool bDemo)
    {
        int nDemo = bDemo ? 1 : 0;
        int r = 0;

        if( is64() )
            r = repcoder64.repc_set_demo(nDemo);
        else
            r = repcoder32.repc_set_demo(nDemo);
        // The returned bool reflects the engine's answer to the request, not the value that was
        // passed in.
        return r == 1;
    }

    // Set net directory for BDE
    public static void set_bde_netdir(string dir)
    {
        if( is64() )
            repcoder64.repc_set_bde_netdir(dir);
        else
            repcoder32.repc_set_bde_netdir(dir);
    }

    // Set flag, thread_safe for the firebird client library
    public static void set_fbclient_thread_safe( bool bSafe )
    {
        int nSafe = bSafe ? 1 : 0;
        if( is64() )
            repcoder64.repc_set_fbclient_thread_safe(nSafe);
        else
            repcoder32.repc_set_fbclient_thread_safe(nSafe);
    }

    // Set flag, thread_safe for the interbase client library
    public static void set_ibclient_thread_safe( bool bSafe )
    {
        int nSafe = bSafe ? 1 : 0;
        if( is64() )
            repcoder64.repc_set_ibclient_thread_safe(nSafe);
        else
            repcoder32.repc_set_ibclient_thread_safe(nSafe);
    }

    // Set report dialog Type
    public static void set_dialog_fonts(int Type)
    {
        if( is64() )
            repcoder64.repc_set_dialog_fonts(Type);
        else
            repcoder32.repc_set_dialog_fonts(Type);
    }

    // Set default user interface language (user_ulang.ini)
    public static void set_user_interface_lang(int Lang)
    {
        if( is64() )
            repcoder64.repc_set_user_interface_lang(Lang);
        else
            repcoder32.repc_set_user_interface_lang(Lang);
    }

    /// <summary>
    /// Creates a report result. It returns an empty string on success and the engine's error text
    /// otherwise, so a non-empty return means failure.
    /// </summary>
    public static string create_result(string FormName, string ResultName, string ResultDesc)
    {
        // The buffer size and the length passed to the engine must stay equal, or the native side
        // could write past the managed array.
        char[] buf = new char[2048];
        int len = 2048;
        int r = 0;

        if( is64() )
            r = repcoder64.repc_create_result(FormName, ResultName, ResultDesc, buf, len);
        else
            r = repcoder32.repc_create_result(FormName, ResultName, ResultDesc, buf, len);

        string ret = "";
        // A return of 1 means success, and the method then returns an empty string. Any other
        // return is treated as failure, and the error text the engine wrote into the buffer is
        // returned. Callers test the result for emptiness, not for a value.
        if( r == 1 ) return ret;
        // The whole 2048-character buffer is scanned because the error text length is not known.
        // Zeros become spaces and Trim removes the padding. Text longer than the buffer cannot be
        // returned in full.
        for( int i = 0; i < len; i++ )
        {
            if( buf[i] == 0 )
                buf[i] = ' ';
        }
        ret = new string(buf);
        return ret.Trim();
    }

    /// <summary>
    /// Same as create_result, but also passes input parameters given as matching number and value
    /// arrays.
    /// </summary>
    public static string create_result_param( string FormName, string ResultName, string ResultDesc, 
                                              int[] pParamsNumbers, string[] pParamsValues )
    {
        char[] buf = new char[2048];
        int len = 2048;
        // The parameter count is clamped to the shorter of the two arrays, and both arrays must be
        // non-null.
        int nParams = pParamsNumbers.Length;
        if( pParamsValues.Length < nParams ) nParams = pParamsValues.Length;
        int r = 0;

        if( is64() )
            r = repcoder64.repc_create_result_param(FormName, ResultName, ResultDesc, nParams, pParamsNumbers, pParamsValues, buf, len);
        else
            r = repcoder32.repc_create_result_param(FormName, ResultName, ResultDesc, nParams, pParamsNumbers, pParamsValues, buf, len);

        string ret = "";
        // As in create_result, an empty string means success and any other text is the engine's
        // error message.
        if( r == 1 ) return ret;
        // The loop bound is len, the buffer size of 2048 allocated above.
        for( int i = 0; i < len; i++ )
        {
            if( buf[i] == 0 )
                buf[i] = ' ';
        }
        ret = new string(buf);
        return ret.Trim();
    }


    /// <summary>
    /// Passes the administration setup to the engine with the flags converted to 0/1. True only
    /// when the engine returns 1.
    /// </summary>
    public static bool admin_setup(bool bInterBase, string ConnString, string User, string Pass, 
                                             string ProjectName, string DbName, string DbLogin, string DbPass, 
                                             string DbRole, bool bVerify, bool bShowErrorMess)
    {
        int nInterBase = bInterBase ? 1 : 0;
        int nVerify = bVerify ? 1 : 0;
        int nShowErrorMess = bShowErrorMess ? 1 : 0;
        int r = 0;

        if( is64() )
            r = repcoder64.repc_admin_setup(nInterBase, ConnString, User, Pass, 
                                             ProjectName, DbName, DbLogin, DbPass, 
                                             DbRole, nVerify, nShowErrorMess);
        else
            r = repcoder32.repc_admin_setup(nInterBase, ConnString, User, Pass, 
                                             ProjectName, DbName, DbLogin, DbPass, 
                                             DbRole, nVerify, nShowErrorMess);
        // With error messages turned off, false is the only sign of failure, because no text is
        // returned.
        return r == 1;
    }

}
