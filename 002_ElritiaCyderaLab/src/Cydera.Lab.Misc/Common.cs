/*
 * Declares two enums, HTTP verbs and a three-state result code, each member carrying a Description
 * label.
 */
using System.Data.SqlClient;
using System.ComponentModel;
using System.Net.Mail;

namespace Cydera.Lab.Misc
{
    public enum Method
    {
        [Description("GET")]
        GET,
        [Description("POST")]
        POST
    }
    
    /// <summary>
    /// Integer values are fixed explicitly, so casts to and from int stay stable.
    /// </summary>
    public enum ReturnValue
    {
        [Description("已存在")]
        Repeat=-1,
        [Description("失败")]
        Failure=0,
        [Description("转载")]
        Succeed=1
    }
}
