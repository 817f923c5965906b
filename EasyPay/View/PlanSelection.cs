/*
 * Shared by the plan lists: a plan chosen in a list becomes the view model's SelectedPurchaseItem
 * and runs the list's price-selection command (kept in the list's Tag). The list's SelectedItem is
 * bound one way, so a plan of the other tab never clears the view model's selection.
 */
using EasyPay.Model;
using EasyPay.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyPay.View
{
    internal static class PlanSelection
    {
        public static void Select(object sender, SelectionChangedEventArgs e)
        {
            var list = (ListBox)sender;
            if (e.AddedItems.Count > 0 && list.DataContext is VipBaseViewModel viewModel)
            {
                viewModel.SelectedPurchaseItem = (PurchaseItem)e.AddedItems[0];
                (list.Tag as ICommand)?.Execute(null);
            }
        }
    }
}
