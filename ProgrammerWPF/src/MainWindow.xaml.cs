/*
 * Code-behind for the main window. It builds the CubeProgrammerViewModel, gives it two callbacks,
 * one that builds programmer arguments from the selected tool tab and one that writes log lines,
 * and forwards the programmer's log and progress events to the log and progress controls. A Win32
 * message hook, installed once the window is loaded, rescans the port lists whenever Windows
 * reports a device change. The Connect button toggles the link: it disconnects when connected;
 * otherwise the view model configures the programmer by calling back into GetProgrammerArgs, and
 * then Connect runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

using ProgrammerWPF.SubControls;
using ProgrammerWPF.SubWindow;
using ProgrammerWPF.ViewModels;
using ProgrammerWPF.UserControls;

using MCUDataBase;
using DataManager;
using CubeProgrammer.Core;
using CubeProgrammer.BriviTo;
using System.IO;
using Path = System.IO.Path;
using Programmer.Properties;

namespace ProgrammerWPF
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly CubeProgrammerViewModel ViewModel;

        public MainWindow()
        {
            this.InitializeComponent();

            this.Title = $"PY32Programmer V{Assembly.GetExecutingAssembly().GetName().Version}";

            // The delegates must be assigned before any call to ViewModel.SetProgrammer, which
            // returns false while GetProgrammerArgs is null.
            ViewModel = new();
            // 由ViewModel调用发送 ProgrammerArgs变量
            ViewModel.GetProgrammerArgs = this.GetProgrammerArgs;

            // ViewModel 记录过程，同步到窗口
            ViewModel.AddLog = LogControl.AddLog;

            // 通用：该Window
            DataContext = ViewModel;

            // 一些事件的添加
            Subscribe();
        }

        // 设备更改，所有WPF窗口重新标定端口
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;


        // 记录语言文件 xmal
        private ResourceDictionary LangRd;

        // Hook 获取系统控制信息，设备更改则发出更新
        private IntPtr DeviceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Any WM_DEVICECHANGE triggers a rescan, whatever its wParam. Returning zero with
            // handled left false lets WPF and other hooks still process the message.
            if (msg == WM_DEVICECHANGE)
            {
                DeviceChange();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 外面使用方法 - 执行UpdateDevice的方法
        /// </summary>
        public void DeviceChange()
        {
            // Rescans the Link, UART, USB and programmer port lists in that order.
            LinkConfiguration.UpdateDevice();
            UartConfiguration.UpdateDevice();
            USBConfiguration.UpdateDevice();
            ProgrammerConfiguration.UpdateDevice();
        }

        // 界面加载则开始监听
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 消息源
            HwndSource? source = PresentationSource.FromVisual(this) as HwndSource;
            // 钩子函数
            source?.AddHook(DeviceChanged);
            // The hook is attached in Loaded because the window has a presentation source only
            // once it is shown. If that source is not an HwndSource, no hook is added and device
            // changes are not seen.
            return;

        }

        #region 事件添加

        // 所有过程事件都缓存到Box中
        private void Subscribe()
        {
            // A new MCU choice in the search box makes OBPage.MCUChanged run.
            SearchBox.MCUChanged += (s, e) => { OBPage.MCUChanged(); };

            ViewModel.Programmer.Append += (sender, e) =>
            {
                // Append entries pass false as the third argument, while the other levels use the
                // default.
                LogControl.AddLog(e, LogBox.Level.Append, false);
            };
            ViewModel.Programmer.Info += (sender, e) =>
            {
                LogControl.AddLog(e, LogBox.Level.Information);
            };
            ViewModel.Programmer.Warning += (sender, e) =>
            {
                LogControl.AddLog(e, LogBox.Level.Warning);
            };
            ViewModel.Programmer.Error += (sender, e) =>
            {
                LogControl.AddLog(e, LogBox.Level.Error);
            };
            // 进度条跟随编程器的进度值与阶段（事件来自后台线程）
            ViewModel.Programmer.PropertyChanged += (sender, e) =>
            {
                // Invoke blocks the raising thread until the UI has updated. Every property
                // change, whatever its name, copies both the progress value and the status text.
                Dispatcher.Invoke(() =>
                {
                    ProgressControl.ProgressValue = ViewModel.Programmer.ProgressValue;
                    ProgressControl.StatusTextBlock.Text = ViewModel.Programmer.ProgressStatus;
                });
            };
        }

        #endregion

        #region - Func
        private ProgrammerArgs? GetProgrammerArgs()
        {
            // The selected tab index is cast straight to ToolChain, so tab order must match the
            // enum's values. No selection (-1), or an index with no case below, falls to default
            // and returns null.
            ToolChain toolChain = (ToolChain)ToolTabControl.SelectedIndex;
            ProgrammerArgs programmerArgs;
            switch (toolChain)
            {
                case ToolChain.BriviTo:
                    {
                        var args = LinkConfiguration.GetProgrammerArgs();
                        // McuInfo must already be set; ViewModel.SetProgrammer checks it for null
                        // before calling here.
                        args.MCUInfo = ViewModel.McuInfo;
                        programmerArgs = args;
                        break;
                    }
                case ToolChain.Uart:
                    {
                        var args = UartConfiguration.GetProgrammerArgs();
                        args.MCUInfo = ViewModel.McuInfo;
                        programmerArgs = args;
                        break;
                    }
                case ToolChain.USB:
                    {
                        var args = USBConfiguration.GetProgrammerArgs();
                        args.MCUInfo = ViewModel.McuInfo;
                        programmerArgs = args;
                        break;
                    }
                case ToolChain.PYProgrammer:
                    {
                        var args = ProgrammerConfiguration.GetProgrammerArgs();
                        args.MCUInfo = ViewModel.McuInfo;
                        programmerArgs = args;
                        break;
                    }
                case ToolChain.JLink:
                    {
                        var args = JLinkConfiguration.GetProgrammerArgs();
                        // JLink arguments take the name and flash range instead of the MCU record.
                        // FlashEnd is start plus size, so 0x08000000 with size 0x10000 gives
                        // 0x08010000, one past the last flash byte.
                        args.Name = ViewModel.McuInfo.Name;
                        args.FlashStart = ViewModel.McuInfo.FlashAddr;
                        args.FlashEnd = ViewModel.McuInfo.FlashAddr + ViewModel.McuInfo.FlashSize;
                        programmerArgs = args;
                        break;
                    }
                default:
                    return null;
            }

            // The programmer is configured here, and ViewModel.SetProgrammer then sets it again
            // using its own ToolChainIndex.
            ViewModel.Programmer.SetProgrammer(toolChain, programmerArgs);
            return programmerArgs;
        }
        #endregion


        #region - 事件
        

        // 连接Button
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.Programmer.IsConnected) // 如果已经连接:则断开
            {

                ViewModel.Programmer.Disconnect();

            }
            else // 尝试连接
            {
                // SetProgrammer returns false when no MCU is chosen or no arguments could be
                // built, and Connect is then skipped.
                if (ViewModel.SetProgrammer())
                {
                    ViewModel.Programmer.Connect();
                }
            }
        }

        #endregion

        #region 多语言设置|打开文件
        private bool LoadLanguage(string name)
        {
            //UI文件名
            string res = String.Format("Language\\{0}.xaml", name.ToLower());
            // Name "EN" loads the relative resource Language\en.xaml. The new dictionary is loaded
            // before the old one is removed, so a load that throws leaves the current language in
            // place and returns false.
            try
            {
                //添加新UI资源字典
                ResourceDictionary UiResourceDict = Application.LoadComponent(new System.Uri(res, System.UriKind.Relative)) as ResourceDictionary;

                //移除旧字典
                if (LangRd != null)
                {
                    this.Resources.MergedDictionaries.Remove(LangRd);
                }

                this.Resources.MergedDictionaries.Add(UiResourceDict);

                // Keeps the loaded dictionary so the next call can remove it, rather than stacking
                // one language on another.
                LangRd = UiResourceDict;
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
