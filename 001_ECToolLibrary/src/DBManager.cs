/*
 * Thin SQLite access for the app database and the per-device tightening databases, all under the
 * folder in m_strDBFolder. Each call opens its own connection from a file path and runs one
 * command with the given parameters. It then either returns a reader that owns the connection or
 * closes everything at once. Errors while opening or running the command are caught. A failure
 * shows as IsSucceed false with an empty reader, so callers can dispose the reader in a using
 * block without null checks.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ECToolLibrary
{
    /// <summary>
    /// SQLite データベースへのアクセス。アプリのデータベース（ECTool.db）と、
    /// 機器ごとの締付データベース（Tightening_コントローラID_デバイスID.db）を m_strDBFolder に置く
    /// </summary>
    public class DBManager
    {
        #region 変数宣言
        /// <summary>
        /// データベースのフォルダ（アプリ起動時に LocalFolder を設定する）
        /// </summary>
        public static string m_strDBFolder = "";
        public const string c_strDBFileName = "ECTool.db";

        // 締付データベースの対象機器
        public string m_strDeviceID = "";
        /// <summary>
        /// Per-instance target of DoTighteningQuery. Both ID strings go into the file name exactly
        /// as given, so they must be set before querying.
        /// </summary>
        public string m_strControllerID = "";
        #endregion

        /// <summary>
        /// クエリ結果。QueryReader は失敗時や行を返さない文でも null にならない（呼び出し側が Dispose する）
        /// </summary>
        public class QueryResult
        {
            public bool IsSucceed;
            public SqliteDataReader QueryReader;
        }

        /// <summary>
        /// アプリのデータベースで SQL を実行し、結果の Reader を返す
        /// </summary>
        public static QueryResult DoQuery(string IN_strSQL, params SqliteParameter[] IN_Parameters)
        {
            // Goes through Execute, so the returned reader holds the only reference to its
            // connection, and disposing the reader closes it.
            return Execute(Path.Combine(m_strDBFolder, c_strDBFileName), IN_strSQL, IN_Parameters);
        }

        /// <summary>
        /// アプリのデータベースで結果を返さない SQL を実行する
        /// </summary>
        public static bool DoNonQuery(string IN_strSQL, params SqliteParameter[] IN_Parameters)
        {
            // Unlike DoQuery, the connection and command are disposed before returning. Any
            // exception, whether from opening the file or from the SQL, becomes false.
            try
            {
                using (SqliteConnection connection = Open(Path.Combine(m_strDBFolder, c_strDBFileName)))
                using (SqliteCommand command = new SqliteCommand(IN_strSQL, connection))
                {
                    // An empty params array adds nothing, so SQL without placeholders runs as is.
                    command.Parameters.AddRange(IN_Parameters);
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// m_strControllerID / m_strDeviceID の締付データベースで SQL を実行する
        /// </summary>
        public QueryResult DoTighteningQuery(string IN_strSQL, params SqliteParameter[] IN_Parameters)
        {
            // Example: controller "1" and device "23" give Tightening_1_23.db.
            // Microsoft.Data.Sqlite creates the file on first open when it does not exist.
            string strFile = string.Format("Tightening_{0}_{1}.db", m_strControllerID, m_strDeviceID);
            return Execute(Path.Combine(m_strDBFolder, strFile), IN_strSQL, IN_Parameters);
        }

        private static SqliteConnection Open(string IN_strPath)
        {
            // The builder quotes the path where needed, so folder names with spaces or semicolons
            // still form a valid connection string.
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = IN_strPath }.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Reader を閉じると接続も閉じる。失敗したときは空の Reader を返す
        /// </summary>
        private static QueryResult Execute(string IN_strPath, string IN_strSQL, SqliteParameter[] IN_Parameters)
        {
            QueryResult result = new QueryResult();
            SqliteConnection connection = null;
            try
            {
                connection = Open(IN_strPath);
                SqliteCommand command = new SqliteCommand(IN_strSQL, connection);
                command.Parameters.AddRange(IN_Parameters);
                // CloseConnection ties the connection's lifetime to the reader, which is why the
                // connection is not in a using block.
                result.QueryReader = command.ExecuteReader(CommandBehavior.CloseConnection);
                result.IsSucceed = true;
            }
            catch (Exception)
            {
                // The failed connection, if one was created, is disposed before an in-memory one
                // takes its place.
                connection?.Dispose();
                connection = new SqliteConnection("Data Source=:memory:");
                connection.Open();
                // WHERE 0 is always false, so this reader has no rows: the caller's first Read()
                // returns false, and disposing the reader closes the in-memory connection.
                result.QueryReader = new SqliteCommand("SELECT 0 WHERE 0", connection).ExecuteReader(CommandBehavior.CloseConnection);
                result.IsSucceed = false;
            }
            return result;
        }
    }
}
