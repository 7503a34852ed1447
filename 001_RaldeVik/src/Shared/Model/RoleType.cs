namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// 角色信息
    /// </summary>
    public enum RoleType
    {
        /// <summary>
        /// Values start at 3, so default zero matches no role.
        /// </summary>
        Dean=3,
        Teacher = 4,
        Student = 5
    }
}
