using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using tainicom.TreeViewEx;

namespace ZenlaRia
{
    /// <summary>
    /// Shared helpers: file dialogs, model loading and export through the engine, JSON and
    /// conversion helpers, and the display precisions.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Decimal places of positions and of rotations shown in the panels.
        /// </summary>
        public static int s_pos_precision = 2;
        public static int s_rot_precision = 2;
        public static double s_deg_to_rad = Math.PI / 180.0;
        public static double s_rad_to_deg = 180.0 / Math.PI;

        /// <summary>
        /// Asks for one or more files to open; cancelling gives an empty list.
        /// </summary>
        public static List<string> GetFilePath(string filter)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = filter,
                Multiselect = true,
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return new List<string>();
            }
            return new List<string>(dialog.FileNames);
        }

        /// <summary>
        /// Has the engine read a model file into the scene; the caller synchronises the trees
        /// afterwards.
        /// </summary>
        public static async Task LoadModelFromLocal(string path)
        {
            MainWindow.GetInstance().ShowProgressBar(true);
            JObject work = new JObject();
            work["path"] = path;
            Proxyer.Instance.BeginCmd(CommandType.kDataChangeCommand);
            await Task.Run(() => Proxyer.Instance.SetCmdParam("ImportModelLocal", work.ToString()));
            MainWindow.GetInstance().ShowProgressBar(false);
            MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.info, "导入模型：" + path);
        }

        /// <summary>
        /// Loads a mechanism package into the scene and adds its models to the trees.
        /// </summary>
        public static async Task OnLoadEntity(string path)
        {
            MainWindow.GetInstance().ShowProgressBar(true);
            JObject param = new JObject();
            param["path"] = path;
            Proxyer.Instance.BeginCmd(CommandType.kContextCmd);
            JObject layout = null;
            await Task.Run(() => layout = Proxyer.Instance.SetAndGetCmdParam("LoadEntity", param.ToString()));
            if (layout != null && MainWindow.GetInstance().GetAssembleTree().UpdateItemNOdeFromLayoutJson(layout))
            {
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.info, "导入装置：" + path);
            }
            Proxyer.Instance.SetCmdParam("Commit", "");
            MainWindow.GetInstance().ShowProgressBar(false);
            MainWindow.GetInstance().SynchronContext();
        }

        /// <summary>
        /// Asks for mechanism packages and loads each of them.
        /// </summary>
        public static async void OnLoadLayoutContext()
        {
            foreach (var path in GetFilePath("ZenlaRia Context Package (*.hzmpkg)|*.hzmpkg"))
            {
                await OnLoadEntity(path);
            }
        }

        /// <summary>
        /// Creates an empty model in the engine and its node in the assembly tree; null when the
        /// engine makes none.
        /// </summary>
        public static Node_Assemble CreateNewModel()
        {
            Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
            JObject model = Proxyer.Instance.SetAndGetCmdParam("CreateNewModel", "");
            Proxyer.Instance.SetCmdParam("Commit", "");
            if (model == null)
            {
                return null;
            }
            var node = MainWindow.GetInstance().AddAssembleModelNode(model);
            MainWindow.GetInstance().SynchronContext();
            return node;
        }

        /// <summary>
        /// Writes the model data["ID"] as a mechanism package to data["path"]; true when the
        /// engine reports it written.
        /// </summary>
        public static bool ExportEntityModel(JObject data)
        {
            Proxyer.Instance.BeginCmd(CommandType.kContextCmd);
            JObject result = Proxyer.Instance.SetAndGetCmdParam("ExportEntity", data.ToString());
            if (result == null || result["Result"] == null || !(bool)result["Result"])
            {
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "导出装置失败：" + data["path"]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves a picture of the model data["ID"] to data["path"].
        /// </summary>
        public static void ExportScreenshot(JObject data)
        {
            Proxyer.Instance.SetCmdParam("ExportScreenshot", data.ToString());
        }

        /// <summary>
        /// Copies every property of source into target, replacing those of the same name.
        /// </summary>
        public static void MergeJObjects(JObject target, JObject source)
        {
            target.Merge(source, new Newtonsoft.Json.Linq.JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        }

        public static JToken CreateNewUuid()
        {
            return TGuid.CreateUuid().toString();
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC as local time.
        /// </summary>
        public static DateTime ConvertSecondsToDateTime(long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
        }

        /// <summary>
        /// Stores a string value under the current user's key sub_key.
        /// </summary>
        public static void WriteToRegistry(string name, string value, string sub_key)
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(sub_key);
            key.SetValue(name, value);
        }
    }
}
