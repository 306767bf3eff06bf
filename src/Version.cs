namespace Solredex.CC.Protocols
{
    /// <summary>
    /// 协议版本
    /// </summary>
    public enum Version : ushort
    {
        V_0001 = 1
    }
}
