namespace Auth.API.Helpers
{
    public static class EnumType
    {
        /// <summary>
        /// UserType ids as stored in User.UserTypeId and in the role claim of a token.
        /// </summary>
        public enum UserType
        {
            Admin = 1,
            Seller = 2,
            Buyer = 3
        }

        /// <summary>
        /// Role ids as stored in User.RoleId.
        /// </summary>
        public enum UserRole
        {
            Buyer = 3
        }
    }
}
