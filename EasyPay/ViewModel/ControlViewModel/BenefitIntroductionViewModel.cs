/*
 * Builds the fixed table behind a benefit comparison dialog. The constructor fills AuthorityList
 * with one AuthorityModel per service, in four groups of seven, five, ten and four rows, and wires
 * CloseCommand to OnClose. The dialog is dismissed through the inherited CloseAction, which
 * OnClose invokes only when something has set it. Every cell is a string, so a column can hold
 * either a "1"/"0" flag or a free-text note, and reading them is left to whatever binds the list.
 */
using System.Collections.ObjectModel;

namespace EasyPay.ViewModel.ControlViewModel
{
    /// <summary>
    /// Both bindable members are filled once in the constructor, so a bound view sees the full list
    /// and a working command from the start. The class itself never adds, removes or reorders rows
    /// afterwards.
    /// </summary>
    public class BenefitIntroductionViewModel : VipBaseViewModel
    {
        /// <summary>
        /// Row order is insertion order, and ObservableCollection keeps it, so the groups reach the
        /// view exactly as written here. To move a service, move its Add call.
        /// </summary>
        public BenefitIntroductionViewModel()
        {
            // Created before any row is added. It wraps OnClose and can always execute, because no
            // canExecute delegate is passed.
            CloseCommand = new GalaSoft.MvvmLight.Command.RelayCommand(OnClose);
            // Assigned here because the property is get-only. The instance is never replaced, so
            // the bound view keeps the same collection for the lifetime of this view model.
            AuthorityList = new ObservableCollection<AuthorityModel>();

            //转成PDF
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "Word转PDF",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "1",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            // Every row in this group follows one pattern: UserAuthority holds the page-limit note
            // instead of a flag, SvipAuthority is "1", and of the four package columns only
            // File2PDFAuthority is "1".
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "Excel转PDF",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "1",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PPT转PDF",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "1",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "图片转PDF",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "1",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "TXT转PDF",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "1",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "CAD转PDF",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "1",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            // The CAJ row closes the first group of seven. The next Add starts the second group.
            // Groups exist only as position and comments, because AuthorityModel has no field that
            // records a group.
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "CAJ转PDF",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "1",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            
            //转换成文件
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF转Word",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "1",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            // Same pattern as the previous group, except that PDF2FileAuthority is the single
            // package column set to "1". UserAuthority still carries the page-limit note rather
            // than a flag.
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF转Excel",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "1",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF转PPT",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "1",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF转图片",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "1",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF转TXT",
                UserAuthority = "有页数限制",
                SvipAuthority = "1",
                PDF2FileAuthority = "1",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "0"
            });
            
            //PDF操作
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF拆分",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            // From this group on, UserAuthority holds the flag "0" instead of a note,
            // SvipAuthority stays "1", and PDFOperAuthority is the one package column set to "1"
            // across all ten operation rows.
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF合并",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "页面编辑",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "提取页面",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF加密",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF解密",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF加水印",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF旋转",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF压缩",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF提取图片",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "1",
                PDFEditAuthority = "0"
            });
            
            //PDF编辑器
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF阅读",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "1"
            });
            // Last group of four. PDFEditAuthority is the only package flag, and UserAuthority
            // stays "0" as in the operations group.
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF编辑",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "1"
            });
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF打印",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "1"
            });
            // Across all 26 rows, SvipAuthority is "1" and exactly one package column is "1". A
            // new row should set all seven properties like these, because any property left out
            // stays null rather than "0".
            AuthorityList.Add(new AuthorityModel()
            {
                ServiceName = "PDF修改",
                UserAuthority = "0",
                SvipAuthority = "1",
                PDF2FileAuthority = "0",
                File2PDFAuthority = "0",
                PDFOperAuthority = "0",
                PDFEditAuthority = "1"
            });
        }
        /// <summary>
        /// 关闭弹框事件
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// 权益列表
        /// </summary>
        public ObservableCollection<AuthorityModel> AuthorityList { get; }

        /// <summary>
        /// Runs through CloseCommand. The null-conditional call makes a click do nothing when no
        /// CloseAction has been set.
        /// </summary>
        private void OnClose()
        {
            CloseAction?.Invoke();
        }
    }

    /// <summary>
    /// One row of the comparison table. It is a plain class with settable string properties and no
    /// change notification, so edits made after the view has read a row are not pushed to the
    /// screen.
    /// </summary>
    public class AuthorityModel
    {
        /// <summary>
        /// 服务名称
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// 普通用户权益
        /// </summary>
        public string UserAuthority { get; set; }

        /// <summary>
        /// 会员权益
        /// </summary>
        public string SvipAuthority { get; set; }

        /// <summary>
        /// PDF转文件权益
        /// </summary>
        public string PDF2FileAuthority { get; set; }

        /// <summary>
        /// 文件转PDF权益
        /// </summary>
        public string File2PDFAuthority { get; set; }

        /// <summary>
        /// PDF操作权益
        /// </summary>
        public string PDFOperAuthority { get; set; }

        /// <summary>
        /// PDF编辑器服务
        /// </summary>
        public string PDFEditAuthority { get; set; }
    }

}
