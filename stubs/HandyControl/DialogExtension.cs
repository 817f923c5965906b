// Stand-in for HandyControl's DialogExtension: hands the shown view's view model to the opener and
// waits for the view model to close the dialog.
using System;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools.Extension
{
    public static class DialogExtension
    {
        public static Dialog Initialize<TViewModel>(this Dialog dialog, Action<TViewModel> configure)
        {
            if (dialog.Content is FrameworkElement view)
            {
                // 视图未设置 DataContext 时由此创建视图模型
                if (!(view.DataContext is TViewModel))
                {
                    view.DataContext = Activator.CreateInstance<TViewModel>();
                }
                configure?.Invoke((TViewModel)view.DataContext);
            }
            return dialog;
        }

        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var completion = new TaskCompletionSource<TResult>();
            if (dialog.Content is FrameworkElement view && view.DataContext is IDialogResultable<TResult> resultable)
            {
                resultable.CloseAction = () =>
                {
                    dialog.Close();
                    completion.TrySetResult(resultable.Result);
                };
            }
            return completion.Task;
        }
    }
}
