namespace Backstage.Core
{
    /// <summary>
    /// Success is 10, not 1, so store the numeric values as they are.
    /// </summary>
    public enum RechargeStatus
    {
        Fail = -1,
        Request = 0,
        Success = 10
    }

    /// <summary>
    /// 角色类型。
    /// </summary>
    public enum RoleType
    {
        /// <summary>
        /// 超级账号
        /// </summary>
        SuperManage = 0x1,
        /// <summary>
        /// 管理账号
        /// </summary>
        Manage = 0x2,
        /// <summary>
        /// 代理帐号
        /// </summary>
        User = 0x4,
        /// <summary>
        /// Set to 5, which is the bit pattern of SuperManage combined with User, so bitwise role
        /// tests will also match it.
        /// </summary>
        XunFei = 0x5
    }
}
