/*
 * Accepts a promo code of 3 to 30 characters, with line breaks removed, only when PromocodeHelper
 * reports it as Applied for the phone given to the constructor.
 */
using FluentValidation;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Validators;

public class PromocodeValidator : AbstractValidator<string>
{
    private readonly string _phone;

    /// <summary>
    /// The phone may be null and is passed unchanged to every CheckPromocode call.
    /// </summary>
    public PromocodeValidator(string phone = null)
    {
        _phone = phone;

        RuleFor(item => item)
            .NotEmpty()
            .NotNull()
            .Length(3, 30)
            .Must(BeAValidPromocode);
    }

    public new FluentValidation.Results.ValidationResult Validate(string context)
    {
        context ??= string.Empty;
        context = context.Replace("\n", "");
        return base.Validate(context);
    }


    private bool BeAValidPromocode(string promocode)
    {
        return PromocodeHelper.CheckPromocode(promocode, _phone) == PromocodeHelper.PromocodeStatus.Applied;
    }
}
