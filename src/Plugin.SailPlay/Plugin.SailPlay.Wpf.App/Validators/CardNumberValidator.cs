/*
 * Accepts a card number of exactly 10 characters; unlike the sibling validators, line breaks are
 * not stripped first, so a trailing newline counts toward the length.
 */
using FluentValidation;

namespace Plugin.SailPlay.App.Validators;

public class CardNumberValidator : AbstractValidator<string>
{
    public CardNumberValidator()
    {
        RuleFor(item => item)
            .NotEmpty()
            .NotNull()
            .Length(10);
    }

    public new FluentValidation.Results.ValidationResult Validate(string context)
    {
        context ??= string.Empty;
        return base.Validate(context);
    }
}
