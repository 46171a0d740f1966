/*
 * Accepts a cashback barcode when both '@' and '&' are present and, once every '@' is removed, the
 * text before the first '&' parses as a GUID.
 */
using FluentValidation;
using System;

namespace Plugin.SailPlay.App.Validators;

public class CashbackBarcodeValidator : AbstractValidator<string>
{
    public CashbackBarcodeValidator()
    {
        RuleFor(item => item)
            .NotEmpty()
            .NotNull()
            .Must(ContainsGuid);
    }

    public new FluentValidation.Results.ValidationResult Validate(string context)
    {
        context ??= string.Empty;
        context = context.Replace("\n", "");
        return base.Validate(context);
    }

    private bool ContainsGuid(string barcode)
    {
        // Example: "@<guid>&123" loses the '@', splits to "<guid>" and passes, while a code
        // without any '@' fails even if it starts with a valid GUID.
        if (barcode.Contains("@") && barcode.Contains("&"))
        {
            barcode = barcode.Replace("@", "");
            return Guid.TryParse(barcode.Split('&')[0], out _);
        }

        return false;
    }
}
