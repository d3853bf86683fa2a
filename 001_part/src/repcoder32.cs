/*
 * Declares the native entry points of repcoder.dll for platform invoke as static extern members,
 * with no managed logic. The repc_ group works with form names, window handles and report
 * parameter lists. Most rcalc_ functions take an int calc_handle first, as returned by
 * rcalc_alloc_handle. Text is read through a function that returns a length paired with one that
 * copies into a caller-supplied char[] of a given length. Every declaration with string or char[]
 * parameters sets CharSet.Unicode. The rest pass only numbers or handles, so the default character
 * set never affects them.
 */
using System;
using System.Runtime.InteropServices;

class repcoder32
{
  /// <summary>
  /// Takes no arguments and returns a plain int, so no marshaling is involved.
  /// </summary>
  [DllImport("repcoder.dll")]  
   public static extern int  repc_init();

  [DllImport("repcoder.dll")]
   public static extern void repc_exit();

  /// <summary>
  /// Report parameters travel as parallel arrays with nParams as their count. The string[] marshals
  /// as an array of pointers to UTF-16 strings and the int[] as a pointer to its elements. The
  /// native side receives only pointers, so nParams is the only length it sees.
  /// </summary>
  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_open_report(IntPtr hWnd, int bModal, string FormName,
                                          int RecordSeqNr,
                                          int nParams, int[] pParamsNumbers, string []pParamsValues, int bParamsUpdate, int bRecNavigate, int bDesignMode, int bAllowDesign, int bAllowUpdate);
  /// <summary>
  /// Same as repc_open_report, but every parameter is packed into the single Parameters string
  /// instead of parallel arrays.
  /// </summary>
  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_open_report2(IntPtr hWnd, int bModal, string FormName, int RecordSeqNr, 
                                        string Parameters, int bParamsUpdate, int bRecNavigate, int bDesignMode, int bAllowDesign, int bAllowUpdate);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_call_report(IntPtr hWnd, int bModal, string FormName, int bDesignMode);

  /// <summary>
  /// Flag-style arguments here are plain int, so any integer value is passed through unchanged with
  /// no bool conversion.
  /// </summary>
  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_call_report_param(IntPtr hWnd,int bModal,string FormName,int bDesignMode,
                                          int nParams, int[] pParamsNumbers, string []pParamsValues, int bParamsUpdate);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_call_report_param2(IntPtr hWnd,int bModal,string FormName,int bDesignMode,
                                                     string Parameters, int bParamsUpdate);

  /// <summary>
  /// Returns void, so the caller gets no status back from either explorer call.
  /// </summary>
  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern void repc_explorer(IntPtr hWnd, int bModal, string Dir, int bDesign, int bResultOnly);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern void repc_explorer_param(IntPtr hWnd, int bModal, string Dir, int bDesign, int bResultOnly, 
                                                 int nParams, int[] pParamsNumbers, string []pParamsValues, int bParamsUpdate);

  /// <summary>
  /// Returns a length used to size the char[] for repc_get_report_desc. The len argument then tells
  /// the native code how large that buffer is.
  /// </summary>
  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_get_report_desc_len(string FormName);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_get_report_desc(string FormName, char[] buf, int len);

  [DllImport("repcoder.dll")]
   public static extern int  repc_get_open_count();

  [DllImport("repcoder.dll")]
   public static extern int  repc_can_exit();

  /// <summary>
  /// These setters return void, so a failed setting cannot be detected through this declaration.
  /// </summary>
  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern void repc_set_user(string User);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern void repc_set_pass(string Pass);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern void repc_set_role(string Role);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern void repc_set_charset(string CharSet);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern void repc_set_logo(string szLogo, int bReplace);

  [DllImport("repcoder.dll")]
   public static extern int  repc_get_demo();

  /// <summary>
  /// Takes an int and returns an int; repc_get_demo reads the same setting without arguments.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern int  repc_set_demo(int bDemo);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern void repc_set_bde_netdir(string dir);

  [DllImport("repcoder.dll")]
   public static extern void repc_set_fbclient_thread_safe(int bSafe);

  [DllImport("repcoder.dll")]
   public static extern void repc_set_ibclient_thread_safe(int bSafe);

  [DllImport("repcoder.dll")]
   public static extern void repc_set_dialog_fonts(int Type);

  [DllImport("repcoder.dll")]
   public static extern void repc_set_user_interface_lang(int Lang);

  /// <summary>
  /// Error text is written into ErrorBuf, with ErrorBufLen giving its capacity, alongside the int
  /// result.
  /// </summary>
  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_create_result(string FormName, string ResultName, string ResultDesc,
                                                char[] ErrorBuf, int ErrorBufLen);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_create_result_param(string FormName, string ResultName, string ResultDesc,
                                                      int nParams, int[] pParamsNumbers, string []pParamsValues, char[] ErrorBuf, int ErrorBufLen);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]  
   public static extern int  repc_admin_setup(int bInterBase, string ConnString, string User, string Pass,
                                              string ProjectName, string DbName, string DbLogin, string DbPass, string DbRole,
                                              int bVerify, int bShowErrorMess);

  /// <summary>
  /// The returned int is the handle that later rcalc_ calls receive. rcalc_copy_handle yields
  /// another handle and rcalc_free_handle releases one.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern int  rcalc_alloc_handle();

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_copy_handle(int calc_handle);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_free_handle(int calc_handle);

  /// <summary>
  /// These queries take only the handle and return an int, so a caller can inspect a handle's state
  /// without side effects visible here.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_state(int calc_handle);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_is_valid(int calc_handle);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_is_compiled(int calc_handle);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_is_executed(int calc_handle);

  /// <summary>
  /// Takes a window handle as IntPtr; App passes IntPtr.Zero for the similar hWnd of
  /// rcalc_show_error.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern void rcalc_set_status_window(int calc_handle, IntPtr hStatWnd);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_compile(int calc_handle, string Source);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_compile_file(int calc_handle, string Source, int Format);

  /// <summary>
  /// nInput and the string[] describe the inputs together. rcalc_execute2 instead takes every value
  /// in one string split by Separator.
  /// </summary>
  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_execute(int calc_handle, int nInput, string []pInputValues);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_execute2(int calc_handle, string InputValues, string Separator);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_input_count(int calc_handle);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_output_count(int calc_handle);

  /// <summary>
  /// Both this length query and rcalc_copy_compiled_text take the bCRLF flag.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_compiled_text_len(int calc_handle, int bCRLF);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_copy_compiled_text(int calc_handle, int bCRLF, char[] buf, int len);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_isnull_input(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_isnull_output(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_input_type(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_output_type(int calc_handle, int number);

  /// <summary>
  /// Text length and numeric scale queries are per item number, with text length offered only for
  /// outputs.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_output_type_textlen(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_input_type_numscale(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_output_type_numscale(int calc_handle, int number);

  /// <summary>
  /// Each type name, name and string value of an input or output has its own length query and copy
  /// pair, all indexed by number.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_input_type_name_len(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_output_type_name_len(int calc_handle, int number);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_copy_input_type_name(int calc_handle, int number, char[] buf, int len);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_copy_output_type_name(int calc_handle, int number, char[] buf, int len);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_input_name_len(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_output_name_len(int calc_handle, int number);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_copy_input_name(int calc_handle, int number, char[] buf, int len);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_copy_output_name(int calc_handle, int number, char[] buf, int len);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_input_string_len(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_output_string_len(int calc_handle, int number);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_copy_input_string(int calc_handle, int number, char[] buf, int len);

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_copy_output_string(int calc_handle, int number, char[] buf, int len);

  /// <summary>
  /// Typed getters return the value directly: double, int, or Int64 for the numeric and time kinds.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern double rcalc_get_input_double(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern double rcalc_get_output_double(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_input_int(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_output_int(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern Int64 rcalc_get_input_numeric(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern Int64 rcalc_get_output_numeric(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern Int64 rcalc_get_input_time(int calc_handle, int number);

  [DllImport("repcoder.dll")]
   public static extern Int64 rcalc_get_output_time(int calc_handle, int number);

  /// <summary>
  /// The error functions take no calc handle, so error text is not tied to any single handle.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_error_text_len();

  [DllImport("repcoder.dll", CharSet = CharSet.Unicode)]
   public static extern int  rcalc_copy_error_text(char[] buf, int len);

  [DllImport("repcoder.dll")]
   public static extern void rcalc_show_error(IntPtr hWnd);

  /// <summary>
  /// These take the same Int64 type that the _time getters return. Each returns one calendar or
  /// clock component as an int.
  /// </summary>
  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_year (Int64 value);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_month (Int64 value);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_day (Int64 value);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_hour (Int64 value);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_minute (Int64 value);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_second (Int64 value);

  [DllImport("repcoder.dll")]
   public static extern int  rcalc_get_millisec (Int64 value);
}
