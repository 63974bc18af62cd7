using System.Collections.Generic;
using System;
using System.Text;

namespace SuperMap.RealEstate.Launcher
{
    public class LauncherInfo
    {
        public String SourceArguments { get; set; }
        public LauncherInfo(String value)
        {
            HashDictionary = new Dictionary<String, String>();

            this.SourceArguments = value;

            // An empty argument is stored in Error instead of being thrown, and Run_Open throws it
            // later.
            if (String.IsNullOrEmpty(value))
            {
                this.Error = new Exception("未初始化，你可能视图直接打开程序！");
                return;
            }

            String str = "smre://";
            if (!value.StartsWith(str))
            {
                throw new Exception("必须以" + str + "开头！");
            }

            // Fewer than five segments, or fewer than five '|' parts below, throw
            // IndexOutOfRangeException, and any extras are ignored. Because the segments are hex
            // ciphertext, a decrypted value may itself contain '/' without affecting this split.
            var strs = value.Substring(str.Length).Split('/');

            this.Type = strs[0];
            this.HostUrl = System_Extend.ToDecrypt(strs[1]);
            this.AppName = System_Extend.ToDecrypt(strs[2]);
            this.Arguments = System_Extend.ToDecrypt(strs[3]);
            if (this.Type.Equals("Install", StringComparison.CurrentCultureIgnoreCase))
            {
                this.GroupName = System_Extend.ToDecrypt(strs[4]);
            }
            else
            {
                String str2 = System_Extend.ToDecrypt(strs[4]);
                var strs2 = str2.Split('|');
                this.UserName = strs2[0];
                this.PassportGuid = strs2[1];
                this.Module_ID = strs2[2];
                this.ProInst_ID = strs2[3];
                this.NowActInst_ID = strs2[4];
            }
        }

        public String GroupName { get; set; }
        public String Type { get; set; }
        public String HostUrl { get; set; }
        public String AppName { get; set; }
        public String Arguments { get; set; }

        public Dictionary<String, String> HashDictionary { get; set; }

        public String UserName { get; set; }
        public String PassportGuid { get; set; }
        public String Module_ID { get; set; }
        public String ProInst_ID { get; set; }
        public String NowActInst_ID { get; set; }

        public String FileName { get; set; }
        public String PathName { get; set; }

        public String ErrorMessage { get; set; }
        public Exception Error { get; set; }
        public void ProcessStart()
        {
            if (this.Type.Equals("Install", StringComparison.CurrentCultureIgnoreCase))
            {
                // Install targets receive only the decrypted Arguments, wrapped in double quotes.
                LaunchHelper.Start(this.FileName, "\"" + this.Arguments + "\"");
            }
            else
            {
                // Other targets receive the host followed by Name:value pairs, and Arguments is
                // encrypted again so that it travels as hex.
                LaunchHelper.Start(this.FileName, QuoteArgument(this.HostUrl),
                    QuoteArgument("Arguments:" + System_Extend.ToEncrypt(this.Arguments)),
                    QuoteArgument("PassportGuid:" + this.PassportGuid),
                    QuoteArgument("UserName:" + this.UserName),
                    QuoteArgument("Module_ID:" + this.Module_ID),
                    QuoteArgument("ProInst_ID:" + this.ProInst_ID),
                    QuoteArgument("NowActInst_ID:" + this.NowActInst_ID)
                    );
            }
        }
        public void ProcessRestart()
        {
            // Relaunches Launcher.exe by bare name with the original smre string, so the new
            // instance parses it again from the start.
            LaunchHelper.Start("Launcher.exe", QuoteArgument(this.SourceArguments));
        }

        /// <summary>
        /// Follows the Windows command-line convention: backslashes are literal unless they come
        /// before a quote, so n backslashes before a quote become 2n+1 and before the closing quote
        /// become 2n. For example, say "hi" becomes "say \"hi\"", and a b\ becomes "a b\\".
        /// </summary>
        private static String QuoteArgument(String value)
        {
            // Null, empty values and values without whitespace or quotes are returned as they are.
            if (String.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append('"');
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
