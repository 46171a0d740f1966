/*
 * Checks a promo code entered for an action: once null becomes empty and line breaks are removed,
 * it must be non-empty and 3 to 30 characters long.
 */
using FluentValidation;

namespace Plugin.SailPlay.App.Validators;

public class ActionSelectPromocodeValidator : AbstractValidator<string>
{
    public ActionSelectPromocodeValidator()
    {
        RuleFor(item => item)
            .NotEmpty()
            .NotNull()
            .Length(3, 30);
    }

    public new FluentValidation.Results.ValidationResult Validate(string context)
    {
        context ??= string.Empty;
        context = context.Replace("\n", "");
        return base.Validate(context);
    }
}
