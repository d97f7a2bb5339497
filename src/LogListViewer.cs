/*
 * A log list control that also serves as the program-wide log entry point through the static
 * Instance, which the constructor sets. AddLogToBackServer sends each message to the proxy and
 * then to AddLogToUI, which builds a row and posts it to the UI context captured at construction
 * when the caller is not the main thread. AddLogRow drops a repeat of the previous message within
 * 3 seconds and scrolls to the newest row. The message box variants log first and then show a
 * dialog. A right-click menu copies the selected row's message or the whole row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using ZenlaRia;

using Newtonsoft.Json;
using System.Windows.Documents;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows.Media;

namespace ZenlaRia
{
    /// <summary>
    /// LogListViewer.xaml 的交互逻辑
    /// </summary>
    public partial class LogListViewer : UserControl
    {

        /// <summary>
        /// One shared menu, opened on right-button release only when a row is selected.
        /// </summary>
        ContextMenu m_menu = new ContextMenu();
        //全局的日志入口处理函数
        public static void LogTryExceptionMessage(Exception exception)
        {
            // The message and stack trace are joined with no separator; the text goes to the
            // Windows event log, a dialog and, if a viewer exists, the log list.
            string? str = "An unhandled exception just occurred: " + exception.Message + exception.StackTrace?.ToString();
            EventLog.WriteEntry("ZenlaRia", "发生异常: " + str, EventLogEntryType.Error);
            MessageBox.Show(str, "Exception Sample", MessageBoxButton.OK, MessageBoxImage.Hand);
            if (Instance != null)
            {
                Instance.AddLogToBackServer(LoggerLevel.err, str);
            }
        }

        public static void CurrentTipOperation(string op)
        {
            // Relies on a LogListViewer having been constructed, since it calls through Instance.
            Instance.SetCurrentTipOperation(op);
        }
        //生成一个日志实例
        public LogListViewer()
        {
            //创建列表和一个用于同步数据的ObjectCollection
            InitializeComponent();
            // The most recently constructed viewer becomes the global log target.
            Instance = this;
            list_view.ItemsSource = new ObservableCollection<LoggerData>();
            list_view.MouseRightButtonUp += List_view_MouseRightButtonUp;
            var btn = new MenuItem { Header = "复制信息行" };
            btn.Click += Copy_line_Click;
            m_menu.Items.Add(btn);

            btn = new MenuItem { Header = "复制整行" };
            btn.Click += Copy_entire_line_Click;
            m_menu.Items.Add(btn);

            // The constructor must run on the UI thread, because this captured context is where
            // AddLogToUI posts rows from other threads.
            mainThreadSynMes = SynchronizationContext.Current;
            InitialLog();
        }
        public void SetCurrentTipOperation(string operate)
        {
            tip_label.Content = operate;
            tip_border.BorderBrush = Brushes.LightGray;
            tip_border.Visibility = Visibility.Collapsed;
            // An empty operation hides the tip; any text shows it with a green border.
            if (operate.Length > 0)
            {
                tip_border.BorderBrush = Brushes.LightGreen;
                tip_border.Visibility = Visibility.Visible;
            }
        }
        private void Copy_entire_line_Click(object sender, RoutedEventArgs e)
        {
            if (list_view.SelectedItem == null) return;
            var node = list_view.SelectedItem as LoggerData;
            if(node != null)
            {
                //复制容器中的所有内容
                Clipboard.SetText(node.Column1 + " " + node.Column2 + " " + node.Column3 + " " +  node.Column4);
            }
        }

        private void List_view_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (list_view.SelectedItem == null) return;
            m_menu.IsOpen = true;
        }

        private void Copy_line_Click(object sender, RoutedEventArgs e)
        {
            if (list_view.SelectedItem == null) return;
            var node = list_view.SelectedItem as LoggerData;
            if (node != null)
            {
                Clipboard.SetText(node.Column3);
            }

        }

        //输出启动信息
        private void InitialLog()
        {
            //公司名称
            string copyRight = "Example Corp.";
            // Startup lines are logged at trace level, so they reach both the proxy and the list.
            AddLogToBackServer(LoggerLevel.trace, copyRight);

            //输出当前程序的版本号
            Assembly assembly = Assembly.GetExecutingAssembly();
            string verionStr = assembly.GetName().Version.ToString();
            AddLogToBackServer(LoggerLevel.trace, verionStr);

            //输出当前程序的编译的时间
            string dateStr = System.IO.File.GetLastWriteTime(GetType().Assembly.Location).ToString("G");
            AddLogToBackServer(LoggerLevel.trace, dateStr);

            AddLogToBackServer(LoggerLevel.trace, "欢迎使用");
        }


        /// <summary>
        /// 将弹窗和输出同步
        /// </summary>
        /// <param name="message"></param>
        /// <param name="source"></param>
        public void AddLogToBackServerAndTraceMessageBox(string message, string source = "")
        {
            AddLogToBackServer(LoggerLevel.trace, message, source);

            Application.Current.Dispatcher.Invoke(() => {
                MessageBox.Show(message, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        public void AddLogToBackServerAndInfoMessageBox(string message, string source = "")
        {
            AddLogToBackServer(LoggerLevel.info, message, source);

            Application.Current.Dispatcher.Invoke(() => {
                MessageBox.Show(message, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }
        public MessageBoxResult AddLogToBackServerAndWarrningMessageBox(string message, string source = "")
        {
            AddLogToBackServer(LoggerLevel.warn, message, source);

            // Unlike the other dialog variants, this one is not dispatched and returns the user's
            // Yes or No choice.
            return MessageBox.Show(message, "警告", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }
        public void AddLogToBackServerAndErrorMessageBox(string message, string source = "")
        {
            AddLogToBackServer(LoggerLevel.err, message, source);

            Application.Current.Dispatcher.Invoke(() => {
                MessageBox.Show(message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            });

        }

        /// <summary>
        /// 在不修改UI的状态下添加日志
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="source"></param>
        public static void AddLogToBackServerNoUi(LoggerLevel level, string message, string source = "")
        {
            // Only the proxy gets the message; the source is not used and nothing is shown.
            Proxyer.GetProxy().AddLog((int)level, message);
        }
        /// <summary>
        /// 日志记录到服务端并在前端UI上显示
        /// </summary>
        /// <param name="level">日志等级</param>
        /// <param name="message">内容</param>
        /// <param name="source">来源</param>
        public void AddLogToBackServer(LoggerLevel level, string message, string source = "")
        {
            // Invoke blocks the caller until the proxy call and the row creation have run on the
            // UI dispatcher.
            Application.Current.Dispatcher.Invoke(() => {
                Proxyer.GetProxy().AddLog((int)level, message);
                AddLogToUI(level, message, source);
            });
        }

        /// <summary>
        /// 输出服务端的日志
        /// </summary>
        /// <param name="data"></param>
        public void AddBackServerLog(JObject data)
        {
            // Server-sent entries are only displayed, not sent back to the proxy; the numeric
            // level is cast straight to LoggerLevel.
            int log_level = (int)data["level"];
            string str = (string)data["message"];
            string tag = (string)data["source"];
            AddLogToUI((LoggerLevel)log_level, str, tag);
        }
        //同步到UI的操作
        private void AddLogRow(Object obj)
        {
            // List<LoggerData> our list is on UI thread
            string tmsg = ((LoggerData)obj).Column3;
            double timestamp = DateTime.Now.TimeOfDay.TotalSeconds;

            //去除重复的日志
            if (tmsg == m_last_log_meg && timestamp - sec_last < 3)
            {
                return;
            }
            sec_last = timestamp;
            m_last_log_meg = tmsg;

            var collection = list_view.ItemsSource as ObservableCollection<LoggerData>;
            if (collection != null)
            {
                collection.Add((LoggerData)obj);

                //设置滚动移动到最后
                list_view.ScrollIntoView(list_view.Items[list_view.Items.Count - 1]);
            }
        }
        private SynchronizationContext mainThreadSynMes;

        public static LogListViewer Instance { get; private set; }

        public void AddLogToUI(LoggerLevel level, string message, string source = "")
        {
            DateTime now = DateTime.Now;
            string levelStr = "";
            switch (level)
            {
                case LoggerLevel.trace:
                    levelStr = "提示";
                    break;
                case LoggerLevel.debug:
                    levelStr = "调试";
                    // Debug messages return here and never appear in the list, though
                    // AddLogToBackServer has already sent them to the proxy.
                    return;
                case LoggerLevel.info:
                    levelStr = "信息";
                    break;
                case LoggerLevel.warn:
                    levelStr = "警告";
                    break;
                case LoggerLevel.err:
                    levelStr = "错误";
                    break;
                case LoggerLevel.critical:
                    levelStr = "严重错误";
                    break;
                // An unknown level gives an empty level column.
                default:
                    break;
            }
            var its = new LoggerData { Column1 = now.ToString("HH:mm:ss"), Column2 = levelStr, Column3 = message, Column4 = source };

            // The thread is identified by comparing the current thread's hash code with the one
            // MainWindow stored for its main thread.
            if (MainWindow.s_main_thread_hash != Thread.CurrentThread.GetHashCode())
            {
                //不是主线程调用的消息通知
                mainThreadSynMes.Post(AddLogRow, its);
            }
            else
            {
                //主线程调用的情况，直接更新UI
                AddLogRow(its);
            }
        }

        private string m_last_log_meg = "";
        private double sec_last = 0;
        /// <summary>
        /// One list row: time, level text, message and source; the message column is what copying
        /// and duplicate checks use.
        /// </summary>
        public class LoggerData
        {
            public string Column1 { get; set; }
            public string Column2 { get; set; }
            public string Column3 { get; set; }
            public string Column4 { get; set; }
        }
    }
}
