/*
 * Maps a user's text message to a command type string. A message made of #, ten digits, another #
 * and at least one more character is treated as account binding. Otherwise the text must equal a
 * command's name or its shortcut digit exactly. Anything else yields Default.
 */
using System.Collections.Generic;

namespace WeiLorrovan.WeixinExtensions
{
    public static class CustomCommand
    {
        public class Command
        {
            public string commandName { get; set; }
            public string commandShortcut { get; set; }
            public string commandType { get; set; }
        }

        public static string getCommandType(string command)
        {
            string result = "Default";
            //0.绑定账号的特殊情形
            //   #学号#密码
            System.Text.RegularExpressions.Regex regexBindingAccount = new System.Text.RegularExpressions.Regex(@"^[#]\d{10}[#].+");
            // For example "#1234567890#abc" matches, while "#123#abc" does not.
            if (regexBindingAccount.IsMatch(command))
            {
                return "BindingAccount";
            }
            //1.直接匹配中文功能
            //   新闻 活动 讲座
            //2.通过简写匹配功能
            //   1 2 3
            foreach (Command com in CommandList)
            {
                if (command == com.commandName || command == com.commandShortcut)
                {
                    result = com.commandType;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// List order sets the order of the subscribe menu, and the first match wins; the
        /// commandType strings must equal those CustomMessageHandler compares against, or the
        /// command gets the error reply.
        /// </summary>
        public static List<Command> CommandList = new List<Command>{
            new Command { commandName = "新闻", commandShortcut = "1", commandType = "News" },
            new Command { commandName = "活动", commandShortcut = "2", commandType = "Acticity" },
            new Command { commandName = "讲座", commandShortcut = "3", commandType = "Lecture" },
            new Command { commandName = "实习", commandShortcut = "4", commandType = "Intern" },
            new Command { commandName = "课表", commandShortcut = "5", commandType = "Timetable" },
            new Command { commandName = "图书", commandShortcut = "6", commandType = "Book" }};
    }
}
