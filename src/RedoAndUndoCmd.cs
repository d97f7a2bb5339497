/*
 * Turns key-up events for Left Ctrl+Y and Left Ctrl+Z into "redo" and "undo" commands sent through
 * Proxyer, then applies the returned result to the assembly tree. m_state gates every entry point
 * and starts as true.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Input;
using ZenlaRia;
using tainicom.TreeViewEx;
using Newtonsoft.Json;

namespace ZenlaRia
{
    class RedoAndUndoCmd
    {
        private bool m_state = true;

        public RedoAndUndoCmd()
        {

        }

        public void KeyUp(object sender, KeyEventArgs e)
        {
            if (!m_state)
                return;

            // Only the left Ctrl key counts. Because this runs on key-up, Ctrl must still be held
            // when Y or Z is released.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && 
                             e.Key == Key.Y)
            {
                JObject jobj = Proxyer.Instance.SetAndGetCmdParam("redo", "");
                UpdateMessage(jobj);
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) &&
                          e.Key == Key.Z)
            {
                JObject jobj = Proxyer.Instance.SetAndGetCmdParam("undo", "");
                UpdateMessage(jobj);
            }
        }

        public void Redo()
        {
            if (!m_state)
                return;

        }

        public void Undo()
        {
            if (!m_state)
                return;

        }

        /// <summary>
        /// The "result" field holds JSON text, which is parsed a second time. Type 103 sets the
        /// selected objects, type 4 deletes sub-models, and any other type is ignored.
        /// </summary>
        private void UpdateMessage(JObject data)
        {
            try
            {
                if (data != null &&
                   data["result"] != null &&
                   data["result"].ToString().Length > 0)
                {
                    data = JObject.Parse(data["result"].ToString());
                    if (data == null)
                        return;

                    // A missing "type" makes this cast throw. A parse failure also throws, and the
                    // catch below logs either one instead of passing it on.
                    int msgType = (Int32)data["type"];
                    if (msgType == 103)///设置上游物体信息
                    {
                        MainWindow.GetInstance().GetAssembleTree().SetSelectObjs(data);
                    }
                    else if (msgType == 4)
                    {
                        MainWindow.GetInstance().GetAssembleTree().DeleteSubMdls(data);
                    }
                }

            }
            catch (System.Exception ex)
            {
                LogListViewer.LogTryExceptionMessage(ex);
            }
        }

        private void CheckStackCmdNum()
        {
            JObject jobj = Proxyer.Instance.GetCmdData("GetCmdData");
            if (jobj == null)
                return;
        }
    }
}
