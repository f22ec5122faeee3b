/*
 * Reads delimited text files into rows of columns and writes comma-separated lines back, all
 * through UWP StorageFile and FileIO calls. ReadFile first tries the platform line reader. When
 * that yields nothing or fails, it re-decodes the raw bytes with Japanese code pages in turn.
 * FlushFile empties a file so that later WriteLine or WriteAll calls, which only append, start
 * from nothing. Every method catches its own exceptions and reports failure through an empty list
 * or a false result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.ApplicationModel;
using Windows.Security.Authorization.AppCapabilityAccess;

namespace ECToolLibrary
{
	public class CSVManager
	{
        /// <summary>
        /// Returns one string array per line, split on both commas and tabs. No quoting is
        /// honoured, so a field holding a comma becomes two columns. On failure at any stage the
        /// caller gets an empty list rather than an exception.
        /// </summary>
        public static async Task<List<string[]>> ReadFile(StorageFile IN_pFile)
        {
            List<string[]> OUT_pRet = new List<string[]>();
            try
            {
                // Windows10対応
                // https://docs.microsoft.com/ja-jp/dotnet/api/system.text.codepagesencodingprovider?view=netcore-3.1
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                try
                {
                    // テキスト一括読み込み
                    var Result = await FileIO.ReadLinesAsync(IN_pFile);

                    // デリミタ別に分解し、配列化していく
                    foreach (string row in Result)
                    {
                        // カンマと、タブで、デリミタの確認・分解
                        char[] delimiterChars = { ',', '\t' };
                        // Each comma or tab splits separately, so "1,\tx" gives three columns:
                        // "1", "" and "x".
                        string[] cols = row.Split(delimiterChars);

                        // 生成したら、リスト化する
                        OUT_pRet.Add(cols);
                    }
                }
                catch (Exception ex)
                {
                    // A failed read, such as bytes that are invalid in the encoding FileIO
                    // expects, discards any partial rows so that the fallbacks below are tried.
                    OUT_pRet.Clear();
                }

                // カラムデータがあればそのまま返す
                if (OUT_pRet.Count() > 0)
                {
                    // Any row at all counts as success, so a file FileIO read without error is
                    // never re-decoded.
                    return OUT_pRet;
                }

                // The raw bytes are read once and reused by each fallback decode. For an empty
                // file the Shift_JIS branch decodes an empty string, whose split still yields one
                // element, so the result is a single row holding one empty column.
                IBuffer buff = await FileIO.ReadBufferAsync(IN_pFile);

                // ここまできてカラムデータなしならShift_JISにてリトライ
                if (OUT_pRet.Count() <= 0)
                {
                    // Shift_JIS
                    try
                    {
                        // Only CR LF ends a line here, so a file using bare LF comes back as one
                        // row whose columns may contain line feeds.
                        string[] Result_Array = Encoding.GetEncoding("Shift_JIS")
                            .GetString(buff.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.None);

                        // テキスト一括読み込み
                        OUT_pRet = new List<string[]>();	// リセット

                        // デリミタ別に分解し、配列化していく
                        foreach (string row in Result_Array)
                        {
                            // カンマと、タブで、デリミタの確認・分解
                            char[] delimiterChars = { ',', '\t' };
                            string[] cols = row.Split(delimiterChars);

                            // 生成したら、リスト化する
                            OUT_pRet.Add(cols);
                        }
                    }
                    catch (Exception ex)
                    {
                        OUT_pRet.Clear();
                    }
                }

                // ここまできてカラムデータなしならiso-2022-jpにてリトライ
                if (OUT_pRet.Count() <= 0)
                {
                    // iso-2022-jp
                    try
                    {
                        string[] Result_Array = Encoding.GetEncoding("iso-2022-jp")
                            .GetString(buff.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.None);

                        // テキスト一括読み込み
                        OUT_pRet = new List<string[]>();	// リセット

                        // デリミタ別に分解し、配列化していく
                        foreach (string row in Result_Array)
                        {
                            // カンマと、タブで、デリミタの確認・分解
                            char[] delimiterChars = { ',', '\t' };
                            string[] cols = row.Split(delimiterChars);

                            // 生成したら、リスト化する
                            OUT_pRet.Add(cols);
                        }
                    }
                    catch (Exception ex)
                    {
                        OUT_pRet.Clear();
                    }
                }

                // ここまできてカラムデータなしならeuc-jpにてリトライ
                if (OUT_pRet.Count() <= 0)
                {
                    // euc-jp
                    try
                    {
                        string[] Result_Array = Encoding.GetEncoding("euc-jp")
                            .GetString(buff.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.None);

                        // テキスト一括読み込み
                        OUT_pRet = new List<string[]>();	// リセット

                        // デリミタ別に分解し、配列化していく
                        foreach (string row in Result_Array)
                        {
                            // カンマと、タブで、デリミタの確認・分解
                            char[] delimiterChars = { ',', '\t' };
                            string[] cols = row.Split(delimiterChars);

                            // 生成したら、リスト化する
                            OUT_pRet.Add(cols);
                        }
                    }
                    catch (Exception ex)
                    {
                        OUT_pRet.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Do Nothing
            }

            // Reached with an empty list when provider registration or the buffer read throws.
            return OUT_pRet;
        }

        /// <summary>
        /// Truncates the file to zero length. Call it before a series of appends to replace the
        /// file's contents. Returns false if the write throws.
        /// </summary>
        public static async Task<bool> FlushFile(StorageFile IN_pFile)
        {
            try
            {
                // テキスト追加を想定
                // テキスト初期化
                await FileIO.WriteTextAsync(IN_pFile, "");
            }
            catch (Exception ex)
            {
                return false;
            }

            // 正常終了（ここまで来れたら。）
            return true;
        }

        /// <summary>
        /// Appends the columns as one line, joined by commas and ended by a line feed; ("a","b")
        /// writes "a,b\n". Values are not quoted or escaped, and with no columns the appended text
        /// is empty.
        /// </summary>
        public static async Task<bool> WriteLine(StorageFile IN_pFile, params string[] IN_strColumns)
        {
            string Txt = "";

            try
            {
                // 全カラムに対して、書き込み実施
                for (int ii = 0; ii < IN_strColumns.Length; ii++)
                {
                    Txt += IN_strColumns[ii];
                    if (ii < IN_strColumns.Length - 1)
                    {
                        Txt += ",";
                    }
                    else
                    {
                        Txt += "\n";
                    }
                }
                await FileIO.AppendTextAsync(IN_pFile, Txt);
            }
            catch (Exception ex)
            {
                return false;
            }

            // 正常終了（ここまで来れたら。）
            return true;
        }

        public static async Task<bool> WriteAll(StorageFile IN_pFile, IEnumerable<string> texts)
        {
            try
            {
                // Each string is appended as its own line, so callers pass prebuilt lines, not
                // columns.
                await FileIO.AppendLinesAsync(IN_pFile, texts);
            }
            catch (Exception ex)
            {
                return false;
            }

            // 正常終了（ここまで来れたら。）
            return true;
        }

		
		
        /// <summary>
        /// Maps true to "オン" and false to "オフ" for display or output.
        /// </summary>
        public static string TextConvertONOFF(bool item)
        {
            string ret = "";

            if (item == true)
            {
                ret = "オン";
            }
            else
            {
                ret = "オフ";
            }

            return ret;
        }
	}
}
