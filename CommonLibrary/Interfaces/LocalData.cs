namespace CommonLibrary.Interfaces
{
    /// <summary>
    /// 本地键值数据
    /// </summary>
    public interface LocalData
    {
        string GetValue(string key);
        void SetValue(string key, string value);
        void RemoveValue(string key);
    }
}
