namespace Core.EmailValidator
{
    /// <summary>
    /// Local check of an e-mail address before it is sent to the account backend.
    /// </summary>
    public static class EmailValidator
    {
        public static bool EmailIsValid(string email)
        {
            return !string.IsNullOrEmpty(email) && EmailValidation.EmailValidator.Validate(email);
        }
    }
}
