// Stand-in for HandyControl's IDialogResultable<T>: a dialog's view model hands back its result and
// is given the action that closes the dialog.
using System;

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }
}
