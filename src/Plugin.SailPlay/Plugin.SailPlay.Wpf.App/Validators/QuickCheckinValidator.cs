/*
 * Accepts quick check-in input only when, after line breaks are removed, it starts with one of
 * three fixed prefixes; nothing after the prefix is checked.
 */
using FluentValidation;

namespace Plugin.SailPlay.App.Validators
{
    internal class QuickCheckinValidator : AbstractValidator<string>
    {
        public QuickCheckinValidator()
        {
            RuleFor(item => item)
                .NotEmpty()
                .NotNull()
                .Must(BeAValidQuickCheckinJson);
        }

        public new FluentValidation.Results.ValidationResult Validate(string context)
        {
            context ??= string.Empty;
            context = context.Replace("\n", "");
            return base.Validate(context);
        }

        /// <summary>
        /// StartsWith is case-sensitive here, so upper-case variants of the prefixes fail.
        /// </summary>
        private bool BeAValidQuickCheckinJson(string json)
        {
            return json.StartsWith("s_p:") || json.StartsWith("s-p:") || json.StartsWith("ы_зЖ");
        }
    }
}
