namespace EasyPay.LySdk
{
    /// <summary>
    /// 当前乐易登录用户
    /// </summary>
    public class LyUserInfo
    {
        public static LyUserInfo Instance { get; } = new LyUserInfo();

        public string EvritraID { get; set; }
        public string Token { get; set; }

        public void Clear()
        {
            EvritraID = null;
            Token = null;
        }
    }
}
