/*
 * Stand-in for the maker's Welletec.Pilot.Controls, which no registry serves: the dialogs the
 * converter's window opens. DialogService shows a plain WPF folder picker over the server's
 * folders (IRemoteFileSystem) and a message box for an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Controls
{
    public interface IRemoteFileSystem
    {
        IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders);
        void RenameFolder(string oldPath, string newPath);
        void DeleteFolder(string path);
        void CreateFolder(string path);
    }

    public interface IDialogService
    {
        bool? ShowServerFolderPickerDialog(IRemoteFileSystem fileSystem, string rootLabel, string title, bool showNetworkFolders, ref string path);
        void ShowException(Exception exception);
    }

    public class DialogService : IDialogService
    {
        /// <summary>
        /// Lists the folders of the current folder (the roots first, or path when it is set);
        /// a double click goes into a folder, ".." goes up, and OK returns the current or selected
        /// folder.
        /// </summary>
        public bool? ShowServerFolderPickerDialog(IRemoteFileSystem fileSystem, string rootLabel, string title, bool showNetworkFolders, ref string path)
        {
            var current = string.IsNullOrEmpty(path) ? null : new FileSystemNode { Name = path, Path = path, IsFolder = true };
            var parents = new Stack<FileSystemNode>();
            var label = new TextBlock { Margin = new Thickness(0, 0, 0, 6) };
            var list = new ListBox { Height = 300, DisplayMemberPath = "Name" };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 6, 0) };
            var cancel = new Button { Content = "Отмена", IsCancel = true, MinWidth = 80 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 6, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(label);
            panel.Children.Add(list);
            panel.Children.Add(buttons);
            var window = new Window { Title = title, Content = panel, Width = 480, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner };

            void Show(FileSystemNode folder)
            {
                current = folder;
                label.Text = folder == null ? rootLabel : folder.Path;
                var nodes = fileSystem.GetFileSystemNodes(folder, string.Empty, showNetworkFolders).Where(n => n.IsFolder).ToList();
                if (folder != null)
                    nodes.Insert(0, new FileSystemNode { Name = "..", IsFolder = true });
                list.ItemsSource = nodes;
            }

            list.MouseDoubleClick += (s, e) =>
            {
                var node = list.SelectedItem as FileSystemNode;
                if (node == null)
                    return;
                if (node.Name == ".." && node.Path == null)
                {
                    Show(parents.Count > 0 ? parents.Pop() : null);
                    return;
                }
                parents.Push(current);
                Show(node);
            };
            ok.Click += (s, e) => window.DialogResult = true;
            Show(current);

            if (window.ShowDialog() != true)
                return false;
            var selected = list.SelectedItem as FileSystemNode;
            var chosen = selected != null && selected.Path != null ? selected : current;
            if (chosen == null)
                return false;
            path = chosen.Path;
            return true;
        }

        public void ShowException(Exception exception)
        {
            MessageBox.Show(exception.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
