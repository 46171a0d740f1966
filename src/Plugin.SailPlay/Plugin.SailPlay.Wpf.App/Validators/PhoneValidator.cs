/*
 * Accepts a phone number of 11 or 12 characters, after '+' signs are removed, whose leading digits
 * form a known country code.
 */
using FluentValidation;

namespace Plugin.SailPlay.App.Validators;

public class PhoneValidator : AbstractValidator<string>
{
    public PhoneValidator()
    {
        RuleFor(item => item)
            .NotEmpty()
            .NotNull()
            .Length(11, 12)
            .Must(CheckRealCountryCode);
    }

    public new FluentValidation.Results.ValidationResult Validate(string context)
    {
        context ??= string.Empty;
        context = context.Replace("+", string.Empty);
        return base.Validate(context);
    }

    /// <summary>
    /// Tries prefixes of 4, 3, 2 and then 1 characters against the country code set; for
    /// "79991234567", only "7" matches. The length guard keeps Substring from throwing on short
    /// input.
    /// </summary>
    private bool CheckRealCountryCode(string value)
    {
        if (value.Length <= 4)
        {
            return false;
        }

        var codeValidator = new PhoneCountryCodeValidator();

        if (codeValidator.Validate(value.Substring(0, 4)).IsValid)
        {
            return true;
        }

        if (codeValidator.Validate(value.Substring(0, 3)).IsValid)
        {
            return true;
        }

        if (codeValidator.Validate(value.Substring(0, 2)).IsValid)
        {
            return true;
        }

        return codeValidator.Validate(value.Substring(0, 1)).IsValid;
    }
}
