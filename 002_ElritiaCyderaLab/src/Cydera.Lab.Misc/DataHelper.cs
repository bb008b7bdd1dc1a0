/*
 * Wraps SQL Server access in static helpers and also renders HTML pager strings. Each query helper
 * builds a SqlCommand and lets IsStoredProc choose StoredProcedure or Text from the SQL string.
 * AddParameters then turns null or empty values into DBNull, and the command runs on a fresh
 * connection. All but one helper connect with the static ConnectionString, which callers must set
 * first; one ExecuteNonQuery overload reads a named config entry instead. CreatCommand builds
 * unconnected commands that ExecuteTransaction binds to one connection and transaction. The four
 * pagination methods share one group-of-links calculation and differ in link format.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Cydera.Lab.Misc
{
    /// <summary>
    /// The only shared state is the static ConnectionString, which every overload without a
    /// connection name reads at call time. Assigning it therefore changes all later calls on every
    /// thread.
    /// </summary>
    public static class  DataHelper
	{
        /// <summary>
        /// 连接字符串
        /// </summary>
        public static string ConnectionString = "";


        /// <summary>
		/// 判断SqlString是T-sql还是存储过程
		/// </summary>
		private static bool IsStoredProc(string SqlString)
		{
            //判断是否有sql select insert update delete
            return !Regex.IsMatch(SqlString, @"(Select[ ]+.+)|(Insert[ ]+.+)|(Delete[ ]+.+)|(Update[ ]+.+)", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 为命令添加参数
        /// </summary>
        private static void AddParameters(SqlCommand command, params SqlParameter[] parameters)
        {
            // A null command makes this a no-op. Each parameter object passed in is itself added
            // to the command, not a copy.
            if (command != null)
            {
                foreach (SqlParameter Temp_SqlParameter in parameters)
                {
                    // Null values, and values whose ToString is empty such as "", are replaced by
                    // DBNull.Value so SQL NULL is sent. This changes the caller's SqlParameter
                    // objects. Example: a parameter created with value "" reads back DBNull.Value
                    // after the call.
                    if (Temp_SqlParameter.Value == null || ((Temp_SqlParameter.Value is DBNull) == false) && Temp_SqlParameter.Value.ToString().Length == 0)
                    {
                        Temp_SqlParameter.Value = DBNull.Value;
                    }
                    command.Parameters.Add(Temp_SqlParameter);
                }
            }
        }

        /// <summary>
        /// 为命令添加参数
        /// </summary>
        private static void AddParameters(SqlCommand command, List<SqlParameter> Parameters)
        {
            // A null or empty list adds nothing and leaves the command untouched.
            if (command != null && Parameters != null &&Parameters.Count>0)
            {
                foreach (SqlParameter Temp_SqlParameter in Parameters)
                {
                    // Same rule as the array overload: null or empty-text values become
                    // DBNull.Value on the caller's own objects.
                    if ((Temp_SqlParameter.Value == null) || ((Temp_SqlParameter.Value is DBNull) == false && Temp_SqlParameter.Value.ToString().Length == 0))
                    {
                        Temp_SqlParameter.Value = DBNull.Value;
                    }
                    command.Parameters.Add(Temp_SqlParameter);
                }
            }
        }



        /// <summary>
        /// 创建命令
        /// </summary>
        public static SqlCommand CreatCommand(string SqlString, params SqlParameter[] parameters)
        {
            // No connection is set here. ExecuteTransaction supplies the connection and
            // transaction when it runs such commands.
            SqlCommand Temp_SqlCommand = new SqlCommand();
            // IsStoredProc treats the string as a procedure name unless it contains select,
            // insert, delete or update (any case) followed by at least one space and more text.
            // Example: "GetUserList" becomes StoredProcedure, while "select * from T" stays Text.
            Temp_SqlCommand.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
            Temp_SqlCommand.CommandText = SqlString;
            AddParameters(Temp_SqlCommand, parameters);
            return Temp_SqlCommand;
        }

        /// <summary>
		/// 获取SqlParameter实例（指定数据类型、大小、值和方向）
		/// </summary>
		public static SqlParameter NewParameter(string name, DbType dbtype, int Size, object value, ParameterDirection direction)
        {
            // Sets every property explicitly. For variable-length output parameters, Size also
            // bounds how much of the returned value is read back.
            SqlParameter parameter = new SqlParameter();
            parameter.DbType = dbtype;
            parameter.ParameterName = name;
            parameter.Size = Size;
            parameter.Direction = direction;
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
		/// 获取SqlParameter实例（指定数据类型、大小、值）
		/// </summary>
		public static SqlParameter NewParameter(string name, DbType dbtype, int Size, object value)
        {
            // Direction stays at SqlParameter's default of Input.
            SqlParameter parameter = new SqlParameter();
            parameter.DbType = dbtype;
            parameter.ParameterName = name;
            parameter.Size = Size;
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
		/// 获取SqlParameter实例（指定数据类型和值）
		/// </summary>
		public static SqlParameter NewParameter(string name, DbType dbtype, object value)
        {
            // Size stays 0, so SqlClient infers it from the value for input parameters.
            SqlParameter parameter = new SqlParameter();
            parameter.DbType = dbtype;
            parameter.ParameterName = name;
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
		/// 获取SqlParameter实例（指定数据类型和方向）
		/// </summary>
		public static SqlParameter NewParameter(string name, DbType dbtype, ParameterDirection direction)
        {
            // No Value is set. This fits Output or ReturnValue parameters, whose Value is read
            // after the command runs.
            SqlParameter parameter = new SqlParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbtype;
            parameter.Direction = direction;
            return parameter;
        }

        /// <summary>
		/// 获取SqlParameter实例（指定值）
		/// </summary>
		public static SqlParameter NewParameter(string name, object value)
        {
            // DbType is not set, so SqlClient infers the type from the value's runtime type. A
            // null value is turned into DBNull later by AddParameters.
            SqlParameter parameter = new SqlParameter();
            parameter.ParameterName = name;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
        /// 获取存储过程返回值
        /// </summary>
        public static SqlParameter NewReturnParameter()
        {
            // After the command runs, Value holds the procedure's integer return code. The
            // parameter is bound by its ReturnValue direction, not matched by name, and
            // AddParameters leaves its null Value as DBNull.
            SqlParameter parameter = new SqlParameter();
            parameter.ParameterName = "@return";
            parameter.Direction = ParameterDirection.ReturnValue;
            return parameter;
        }

		/// <summary>
		/// 执行没有返回记录集的操作
		/// </summary>
		/// <param name="ConnectionName">连接配置项名</param>
		/// <param name="SqlString">sql语句或者存储过程</param>
		/// <param name="parameters">参数</param>
		/// <returns>执行结果</returns>
		public static int ExecuteNonQuery(string ConnectionName, string SqlString, params SqlParameter[] parameters)
        {
            // The name is looked up in the connectionStrings section. An unknown name makes the
            // indexer return null, so ToString throws NullReferenceException before any connection
            // is opened.
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings[ConnectionName].ToString()))
            {
                SqlCommand command = new SqlCommand(SqlString, conn);
                command.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
                AddParameters(command, parameters);
                conn.Open();
                // Returns the number of rows affected. SqlClient reports -1 when no count is
                // available, for example for a SELECT or under SET NOCOUNT ON.
                return command.ExecuteNonQuery();
            }

        }
        /// <summary>
		/// 执行没有返回记录集的操作
		/// </summary>
		/// <param name="SqlString">sql语句或者存储过程</param>
		/// <param name="parameters">参数</param>
		/// <returns>执行结果</returns>
		public static int ExecuteNonQuery(string SqlString, params SqlParameter[] parameters)
        {
            // Uses the static ConnectionString, which must already hold a usable value.
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(SqlString, conn);
                command.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
                AddParameters(command, parameters);
                conn.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行没有返回记录集的操作
        /// </summary>
        /// <param name="SqlString">sql语句或者存储过程</param>
        /// <param name="Timeout">执行语句的超时时间</param>
        /// <param name="parameters">参数</param>
        /// <returns>执行结果</returns>
        public static int ExecuteNonQuery(string SqlString, int Timeout, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(SqlString, conn);
                // Timeout is in seconds, and 0 means the command waits without limit.
                command.CommandTimeout = Timeout;
                command.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
                AddParameters(command, parameters);
                conn.Open();
                return command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// 返回单个结果集
        /// </summary>
        /// <param name="SqlString">sql语句或者存储过程</param>
        /// <param name="parameters">参数</param>
        public static void ExecuteDataSet(string SqlString, DataSet ds, string TableName, params SqlParameter[] parameters)
        {
            // Fills the caller's DataSet instead of returning one. Existing tables stay, and rows
            // are added to any table that already has the target name.
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlDataAdapter sda = new SqlDataAdapter();
                SqlCommand command = new SqlCommand(SqlString, conn);
                command.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
                AddParameters(command, parameters);
                sda.SelectCommand = command;
                conn.Open();
                // With no table name, Fill uses the adapter's default name "Table", then "Table1",
                // "Table2" and so on for further result sets.
                if (TableName == "" || TableName == null)
                {
                    sda.Fill(ds);
                }
                else
                {
                    sda.Fill(ds, TableName);
                }
                // The using block disposes the connection again afterwards, which is harmless on a
                // closed connection.
                conn.Close();
            }
        }

        /// <summary>
        /// 返回单个结果集
        /// </summary>
        /// <param name="SqlString">sql语句或者存储过程</param>
        /// <param name="Parameters">参数</param>
        public static void ExecuteDataSet(string SqlString, DataSet ds, string TableName, List<SqlParameter> Parameters)
        {
            // Same flow as the array overload, with the list form of AddParameters, which also
            // accepts a null list.
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlDataAdapter sda = new SqlDataAdapter();
                SqlCommand command = new SqlCommand(SqlString, conn);
                command.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
                AddParameters(command, Parameters);
                sda.SelectCommand = command;
                conn.Open();
                if (TableName == "" || TableName == null)
                {
                    sda.Fill(ds);
                }
                else
                {
                    sda.Fill(ds, TableName);
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 返回单个结果集
        /// </summary>
        /// <param name="SqlString">sql语句或者存储过程</param>
        /// <param name="parameters">参数</param>
        /// <returns>单个结果集</returns>
        public static IDataReader ExecuteReader(string SqlString, params SqlParameter[] parameters)
        {
            // The connection is not in a using block because the returned reader owns it.
            // CommandBehavior.CloseConnection closes it when the caller closes or disposes the
            // reader, so callers must always do that.
            SqlConnection conn = new SqlConnection(ConnectionString);
            SqlCommand command = new SqlCommand(SqlString, conn);
            command.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
            AddParameters(command, parameters);
            conn.Open();
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If ExecuteReader throws, no reader exists to close the connection, so it is
                // closed here before the exception is rethrown.
                conn.Close();
                throw;
            }
        }
        /// <summary>
        /// 返回单个结果集
        /// </summary>
        /// <param name="behavior">CommandBehavior</param>
        /// <param name="SqlString">sql语句或者存储过程</param>
        /// <param name="parameters">参数</param>
        /// <returns>单个结果集</returns>
        public static IDataReader ExecuteReader(CommandBehavior behavior, string SqlString, params SqlParameter[] parameters)
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            SqlCommand command = new SqlCommand(SqlString, conn);
            command.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
            AddParameters(command, parameters);
            conn.Open();
            try
            {
                // CloseConnection is OR-ed into the caller's flags so the connection is still
                // released with the reader. Example: passing SingleRow runs with SingleRow |
                // CloseConnection.
                return command.ExecuteReader(behavior | CommandBehavior.CloseConnection);
            }
            catch
            {
                conn.Close();
                throw;
            }
        }


        /// <summary>
        /// Returns the first column of the first row. It gives null when the result set is empty
        /// and DBNull.Value when that cell is NULL, so callers must check both before converting.
        /// </summary>
        public static object ExecuteScalar(string SqlString, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(SqlString, conn);
                command.CommandType = IsStoredProc(SqlString) ? CommandType.StoredProcedure : CommandType.Text;
                AddParameters(command, parameters);
                conn.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行事务
        /// </summary>
        /// <param name="SqlArray">sql命令数组</param>
        /// <returns>执行sql命令是否成功</returns>
        public static string ExecuteTransaction(SqlCommand[] SqlArray)
        {
            // All commands run in array order on one connection inside one transaction.
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlTransaction Trans = conn.BeginTransaction();
                // An empty array commits an empty transaction and returns "". Each command's
                // Connection and Transaction are overwritten, so commands from CreatCommand need
                // nothing set beforehand.
                foreach (SqlCommand cmd in SqlArray)
                {
                    cmd.Connection = conn;
                    cmd.Transaction = Trans;
                    try
                    {
                        // A command that affects zero or fewer rows counts as failure and rolls
                        // back everything before it. Because ExecuteNonQuery returns -1 when no
                        // count is reported, for example under SET NOCOUNT ON, such commands also
                        // fail the batch.
                        if (cmd.ExecuteNonQuery() <= 0)
                        {
                            Trans.Rollback();
                            return "修改失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is not rethrown; its message is returned. Callers can tell
                        // success from failure only by whether the returned string is empty.
                        Trans.Rollback();
                        return ex.Message;
                    }
                }
                // Reached only when every command affected at least one row, and the empty string
                // returned below means success.
                Trans.Commit();
                conn.Close();
                return "";
            }
        }

        /// <summary>
		/// 分页公共函数
		/// </summary>
		/// <param name="RecordCount">记录总数</param>
		/// <param name="PageCount">总页数</param>
		/// <param name="PageIndex">当前页</param>
		/// <param name="PageSize">每页记录数</param>
		/// <param name="PageLink">生成指定页链接字符串的公式</param>
		/// <returns></returns>
		public static string AdminPagination(int RecordCount, int PageCount, int PageIndex, int PageSize, string PageLink)
        {
            // Builds an HTML pager: a header with current page, page count, page size and record
            // count, then numbered links formed as PageLink + "&PI=n", plus links that jump a
            // group of PageSize pages back or forward. A RecordCount of 0 or less returns "".
            // PageSize must be nonzero because it is used as a divisor. PageSize serves both as
            // the per-page figure in the header and as the number of links in a group.
            if (RecordCount > 0)
            {
                // A PageIndex past the end is lowered to PageCount.
                if (PageIndex > PageCount)
                    PageIndex = PageCount;

                int upPagerBegin = 0;
                int upPagerEnd = 0;
                // upPager is the last group of links. Example with PageSize 10: PageCount 23 gives
                // 23/10*10+1 = 21 to 20+3 = 23. PageCount 30 takes the else branch and gives
                // 29/10*10+1 = 21 to 30.
                if (PageCount % PageSize != 0)
                {
                    upPagerBegin = (PageCount) / PageSize * PageSize + 1;
                    upPagerEnd = PageCount / PageSize * PageSize + PageCount % PageSize;
                }
                else
                {
                    upPagerBegin = (PageCount - 1) / PageSize * PageSize + 1;
                    upPagerEnd = PageCount;
                }
                int downPagerBegin = 0;
                int downPagerEnd = 0;
                // downPager is the group that holds PageIndex. Example with PageSize 10: PageIndex
                // 15 gives 14/10*10+1 = 11 to 20. PageIndex 20 also gives 11 to 20, because
                // subtracting 1 keeps the group's last page inside the group.
                if (PageIndex > PageSize)
                {
                    downPagerBegin = (PageIndex - 1) / PageSize * PageSize + 1;
                    downPagerEnd = (PageIndex - 1) / PageSize * PageSize + PageSize;
                }
                else if (PageIndex <= PageSize)
                {
                    downPagerBegin = 1;
                    downPagerEnd = PageSize;
                }

                StringBuilder Pagination = new StringBuilder();
                Pagination.Append($"页次：{PageIndex}/{PageCount}页, 每页{PageSize}条, 共{RecordCount}条&nbsp;&nbsp;&nbsp;&nbsp;");
                // An index in the first group of PageSize pages takes this branch. The current
                // page's link gets the extra "current" class.
                if (PageIndex > 0 && PageIndex <= PageSize)
                {
                    for (int i = 1; i <= PageCount; i++)
                    {
                        if (i == PageIndex) Pagination.Append($"<a href='{PageLink}&PI={i}' class='number current'>{i}</a>");
                        else Pagination.Append($"<a href='{PageLink}&PI={i}' class='number'>{i}</a>");
                    }
                    if (PageCount > PageSize)
                    {
                        Pagination.Append($"<a href='{PageLink}&PI={PageSize}' title='Next Page'>下{PageSize}页</a>");
                    }
                }
                else if (PageIndex >= upPagerBegin && PageIndex <= upPagerEnd)
                {
                    // When PageIndex falls in the last group, the back link goes to the page just
                    // before the group, for example 20 for the group 21 to 23. No forward link is
                    // added because no later group exists.
                    Pagination.Append($"<a href='{PageLink}&PI={upPagerBegin - 1}' title='First Page'>上{PageSize}页</a>");
                    // i runs from Begin-1 to End-1 and each link shows i+1, so the group 21 to 23
                    // is listed as 21, 22, 23.
                    for (int i = upPagerBegin - 1; i < upPagerEnd; i++)
                    {
                        if (i + 1 == PageIndex) Pagination.Append($"<a href='{PageLink}&PI={(i + 1)}' class='number current'>{(i + 1)}</a>");

                        else Pagination.Append($"<a href='{PageLink}&PI={(i + 1)}' class='number'>{(i + 1)}</a>");

                    }
                }
                else
                {
                    // A middle group gets both jump links. For the group 11 to 20, the back link
                    // goes to 10 and the forward link to 21. For PageIndex above PageSize,
                    // downPagerEnd+1 stays within PageCount because this branch runs only before
                    // the last group.
                    Pagination.Append($"<a href='{PageLink}&PI={downPagerBegin - 1}' title='First Page'>上{PageSize}页</a>");
                    for (int i = downPagerBegin - 1; i < downPagerEnd; i++)
                    {
                        if (i + 1 == PageIndex) Pagination.Append($"<a href='{PageLink}&PI={(i + 1)}' class='number current'>{(i + 1)}</font></a>");
                        else Pagination.Append($"<a href='{PageLink}&PI={(i + 1)}' class='number'>{(i + 1)}</a>");
                    }
                    Pagination.Append($"<a href='{PageLink}&PI={downPagerEnd + 1}' title='Next Page'>下{PageSize}页</a>");
                }
                return Pagination.ToString();
            }
            else
                return "";
        }

        /// <summary>
        /// Same group arithmetic and branches as AdminPagination, but links are built as PageLink +
        /// "/n". The current page is shown bold as [n], and each link is followed by four
        /// non-breaking spaces.
        /// </summary>
        public static string Pagination(int RecordCount, int PageCount, int PageIndex, int PageSize, string PageLink)
        {
            if (RecordCount > 0)
            {
                if (PageIndex > PageCount)
                    PageIndex = PageCount;

                int upPagerBegin = 0;
                int upPagerEnd = 0;
                // Last-group bounds use the same arithmetic as AdminPagination. Example: PageCount
                // 23 with PageSize 10 gives 21 to 23.
                if (PageCount % PageSize != 0)
                {
                    upPagerBegin = (PageCount) / PageSize * PageSize + 1;
                    upPagerEnd = PageCount / PageSize * PageSize + PageCount % PageSize;
                }
                else
                {
                    upPagerBegin = (PageCount - 1) / PageSize * PageSize + 1;
                    upPagerEnd = PageCount;
                }
                int downPagerBegin = 0;
                int downPagerEnd = 0;
                if (PageIndex > PageSize)
                {
                    downPagerBegin = (PageIndex - 1) / PageSize * PageSize + 1;
                    downPagerEnd = (PageIndex - 1) / PageSize * PageSize + PageSize;
                }
                else if (PageIndex <= PageSize)
                {
                    downPagerBegin = 1;
                    downPagerEnd = PageSize;
                }

                StringBuilder Pagination = new StringBuilder();
                Pagination.Append($"页次：{PageIndex}/{PageCount}页, 每页{PageSize}条, 共{RecordCount}条&nbsp;&nbsp;&nbsp;&nbsp;");
                // For the first group, the current page is the only entry wrapped in strong and
                // brackets; every other page is a plain number link.
                if (PageIndex > 0 && PageIndex <= PageSize)
                {
                    for (int i = 1; i <= PageCount; i++)
                    {
                        if (i == PageIndex) Pagination.Append($"<a href='{PageLink}/{i}' class='number current'><strong>[{i}]</strong></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink}/{i}' class='number'>{i}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                    if (PageCount > PageSize)
                    {
                        Pagination.Append($"<a href='{PageLink}/{PageSize}' title='Next Page'>下{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                }
                else if (PageIndex >= upPagerBegin && PageIndex <= upPagerEnd)
                {
                    // Last-group case: the back link points to upPagerBegin - 1, and no forward
                    // link follows.
                    Pagination.Append($"<a href='{PageLink}/{upPagerBegin - 1}' title='First Page'>上{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    for (int i = upPagerBegin - 1; i < upPagerEnd; i++)
                    {
                        if (i + 1 == PageIndex) Pagination.Append($"<a href='{PageLink}/{(i + 1)}' class='number current'><strong>[{(i + 1)}]</strong></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink}/{(i + 1)}' class='number'>{(i + 1)}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                }
                else
                {
                    // Middle-group case: both jump links are written, around the links of the
                    // group that holds PageIndex.
                    Pagination.Append($"<a href='{PageLink}/{downPagerBegin - 1}' title='First Page'>上{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    for (int i = downPagerBegin - 1; i < downPagerEnd; i++)
                    {
                        if (i + 1 == PageIndex) Pagination.Append($"<a href='{PageLink}/{(i + 1)}' class='number current'><strong>[{(i + 1)}]</strong></font></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink}/{(i + 1)}' class='number'>{(i + 1)}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                    Pagination.Append($"<a href='{PageLink}/{downPagerEnd + 1}' title='Next Page'>下{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                }
                return Pagination.ToString();
            }
            else
                return "";
        }

        /// <summary>
        /// Same layout as Pagination, but each page number is put into PageLink by replacing every
        /// occurrence of the exact text "PI". Example: "/list/PI" for page 3 becomes "/list/3". Any
        /// other "PI" in the link, even inside a longer word, is replaced as well, and no link
        /// class attributes are written.
        /// </summary>
        public static string PaginationByMulti(int RecordCount, int PageCount, int PageIndex, int PageSize, string PageLink)
        {
            if (RecordCount > 0)
            {
                if (PageIndex > PageCount)
                    PageIndex = PageCount;

                int upPagerBegin = 0;
                int upPagerEnd = 0;
                if (PageCount % PageSize != 0)
                {
                    upPagerBegin = (PageCount) / PageSize * PageSize + 1;
                    upPagerEnd = PageCount / PageSize * PageSize + PageCount % PageSize;
                }
                else
                {
                    upPagerBegin = (PageCount - 1) / PageSize * PageSize + 1;
                    upPagerEnd = PageCount;
                }
                int downPagerBegin = 0;
                int downPagerEnd = 0;
                if (PageIndex > PageSize)
                {
                    downPagerBegin = (PageIndex - 1) / PageSize * PageSize + 1;
                    downPagerEnd = (PageIndex - 1) / PageSize * PageSize + PageSize;
                }
                else if (PageIndex <= PageSize)
                {
                    downPagerBegin = 1;
                    downPagerEnd = PageSize;
                }

                StringBuilder Pagination = new StringBuilder();
                Pagination.Append($"页次：{PageIndex}/{PageCount}页, 每页{PageSize}条, 共{RecordCount}条&nbsp;&nbsp;&nbsp;&nbsp;");
                if (PageIndex > 0 && PageIndex <= PageSize)
                {
                    for (int i = 1; i <= PageCount; i++)
                    {
                        // The replacement is ordinal and case-sensitive, so a lower-case "pi" in
                        // PageLink is left untouched.
                        if (i == PageIndex) Pagination.Append($"<a href='{PageLink.Replace("PI", i.ToString())}'><strong>[{i}]</strong></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink.Replace("PI", i.ToString())}'>{i}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                    if (PageCount > PageSize)
                    {
                        Pagination.Append($"<a href='{PageLink.Replace("PI", PageSize.ToString())}'>下{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                }
                else if (PageIndex >= upPagerBegin && PageIndex <= upPagerEnd)
                {
                    // Last group: the back link uses upPagerBegin - 1, for example 20 for the
                    // group 21 to 23.
                    Pagination.Append($"<a href='{PageLink.Replace("PI", (upPagerBegin - 1).ToString())}'>上{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    for (int i = upPagerBegin - 1; i < upPagerEnd; i++)
                    {
                        if (i + 1 == PageIndex) Pagination.Append($"<a href='{PageLink.Replace("PI", (i + 1).ToString())}'><strong>[{(i + 1)}]</strong></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink.Replace("PI", (i + 1).ToString())}'>{(i + 1)}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                }
                else
                {
                    Pagination.Append($"<a href='{PageLink.Replace("PI", (downPagerBegin - 1).ToString())}' title='First Page'>上{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    for (int i = downPagerBegin - 1; i < downPagerEnd; i++)
                    {
                        if (i + 1 == PageIndex) Pagination.Append($"<a href='{PageLink.Replace("PI", (i + 1).ToString())}'><strong>[{(i + 1)}]</strong></font></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink.Replace("PI", (i + 1).ToString())}'>{(i + 1)}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                    // The forward link uses downPagerEnd + 1, for example 21 when the current
                    // group is 11 to 20.
                    Pagination.Append($"<a href='{PageLink.Replace("PI", (downPagerEnd + 1).ToString())}'>下{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                }
                return Pagination.ToString();
            }
            else
                return "";
        }

        /// <summary>
        /// Builds the same "&amp;PI=n" links as AdminPagination, combined with Pagination's bold
        /// bracketed current page and non-breaking-space spacing.
        /// </summary>
        public static string PaginationbyParam(int RecordCount, int PageCount, int PageIndex, int PageSize, string PageLink)
        {
            if (RecordCount > 0)
            {
                if (PageIndex > PageCount)
                    PageIndex = PageCount;

                int upPagerBegin = 0;
                int upPagerEnd = 0;
                if (PageCount % PageSize != 0)
                {
                    upPagerBegin = (PageCount) / PageSize * PageSize + 1;
                    upPagerEnd = PageCount / PageSize * PageSize + PageCount % PageSize;
                }
                else
                {
                    upPagerBegin = (PageCount - 1) / PageSize * PageSize + 1;
                    upPagerEnd = PageCount;
                }
                int downPagerBegin = 0;
                int downPagerEnd = 0;
                // downPager is the group holding PageIndex. Example with PageSize 10: PageIndex 35
                // gives 34/10*10+1 = 31 to 40.
                if (PageIndex > PageSize)
                {
                    downPagerBegin = (PageIndex - 1) / PageSize * PageSize + 1;
                    downPagerEnd = (PageIndex - 1) / PageSize * PageSize + PageSize;
                }
                else if (PageIndex <= PageSize)
                {
                    downPagerBegin = 1;
                    downPagerEnd = PageSize;
                }

                StringBuilder Pagination = new StringBuilder();
                Pagination.Append($"页次：{PageIndex}/{PageCount}页, 每页{PageSize}条, 共{RecordCount}条&nbsp;&nbsp;&nbsp;&nbsp;");
                if (PageIndex > 0 && PageIndex <= PageSize)
                {
                    for (int i = 1; i <= PageCount; i++)
                    {
                        if (i == PageIndex) Pagination.Append($"<a href='{PageLink}&PI={i}' class='number current'><strong>[{i}]</strong></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink}&PI={i}' class='number'>{i}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                    if (PageCount > PageSize)
                    {
                        Pagination.Append($"<a href='{PageLink}&PI={PageSize}' title='Next Page'>下{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                }
                else if (PageIndex >= upPagerBegin && PageIndex <= upPagerEnd)
                {
                    Pagination.Append($"<a href='{PageLink}&PI={upPagerBegin - 1}' title='First Page'>上{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    for (int i = upPagerBegin - 1; i < upPagerEnd; i++)
                    {
                        if (i + 1 == PageIndex) Pagination.Append($"<a href='{PageLink}&PI={(i + 1)}' class='number current'><strong>[{(i + 1)}]</strong></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink}&PI={(i + 1)}' class='number'>{(i + 1)}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                }
                else
                {
                    Pagination.Append($"<a href='{PageLink}&PI={downPagerBegin - 1}' title='First Page'>上{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    for (int i = downPagerBegin - 1; i < downPagerEnd; i++)
                    {
                        if (i + 1 == PageIndex) Pagination.Append($"<a href='{PageLink}&PI={(i + 1)}' class='number current'><strong>[{(i + 1)}]</strong></font></a>&nbsp;&nbsp;&nbsp;&nbsp;");
                        else Pagination.Append($"<a href='{PageLink}&PI={(i + 1)}' class='number'>{(i + 1)}</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                    }
                    // Together with the back link at downPagerBegin - 1, this lets a reader step
                    // through the pages one group of PageSize at a time.
                    Pagination.Append($"<a href='{PageLink}&PI={downPagerEnd + 1}' title='Next Page'>下{PageSize}页</a>&nbsp;&nbsp;&nbsp;&nbsp;");
                }
                return Pagination.ToString();
            }
            else
                return "";
        }

    }
}
