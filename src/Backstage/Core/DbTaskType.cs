namespace Backstage.Core
{
    /// <summary>
    /// Values start at 1, so the default of 0 is not a valid task type.
    /// </summary>
    public enum DbTaskType
    {
        /// <summary>
        /// 增加元宝
        /// </summary>
        AddIngot = 0x1,
        /// <summary>
        /// 管理员增加元宝
        /// </summary>
        ManageAddIngot,
        /// <summary>
        /// 修改密码
        /// </summary>
        ModifyPwd,
        /// <summary>
        /// 增加资源
        /// </summary>
        AddRes,
        /// <summary>
        /// 增加物品
        /// </summary>
        AddItems,
        /// <summary>
        /// 修改头像
        /// </summary>
        ChangeHeadId,
    }
}
