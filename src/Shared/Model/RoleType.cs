namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// 角色信息
    /// </summary>
    public enum RoleType
    {
        /// <summary>
        /// Default zero: no role known (not a dean).
        /// </summary>
        None = 0,
        Dean=3,
        Teacher = 4,
        Student = 5
    }
}
