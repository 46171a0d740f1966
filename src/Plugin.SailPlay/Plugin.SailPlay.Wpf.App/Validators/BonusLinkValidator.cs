/*
 * Accepts a bonus link only when it contains a fixed host name and a GUID-shaped token. Null
 * becomes empty and line breaks are stripped first, and both checks compare in lower case.
 */
using FluentValidation;
using System.Text.RegularExpressions;

namespace Plugin.SailPlay.App.Validators;

public class BonusLinkValidator : AbstractValidator<string>
{
    public BonusLinkValidator()
    {
        RuleFor(item => item)
            .NotEmpty()
            .NotNull()
            .Must(BeAValidHost)
            .Must(BeAValidGuid);
    }

    public new FluentValidation.Results.ValidationResult Validate(string context)
    {
        context ??= string.Empty;
        context = context.Replace("\n", "");
        return base.Validate(context);
    }

    private bool BeAValidHost(string link)
    {
        return link.ToLower().Contains("premium.mts.ru");
    }

    private bool BeAValidGuid(string link)
    {
        // The pattern is unanchored, so the token may sit anywhere in the link, and letters a-z
        // are allowed, not only hex digits.
        const string pattern = @"([a-z0-9]{8}-([a-z0-9]{4}-){3}[a-z0-9]{12})";
        return Regex.IsMatch(link.ToLower(), pattern);
    }
}
