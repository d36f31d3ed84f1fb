namespace SerialCom
{
    /// <summary>
    /// 端口下拉框的一项，DisplayMemberPath = "com"
    /// </summary>
    public class customer
    {
        public string com { get; set; }
    }
}
