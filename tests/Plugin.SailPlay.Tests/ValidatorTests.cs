/*
 * Tests that pin which inputs each validator accepts and rejects. The promocode test writes
 * SailPlayConfig.json to point at a local stub of SailPlay's API on a free port.
 */
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Validators;
using SailPlay.Api;
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Plugin.SailPlay.App.Tests;

public class ValidatorTests
{
    /// <summary>
    /// This constant hides System.Guid inside the class, so Guid here always means this string.
    /// </summary>
    private const string Guid = "0f8fad5b-d9cb-469f-a165-70867728950e";

    [Fact]
    public void PhoneValidatorTakesOnlyRealCountryCodes()
    {
        var validator = new PhoneValidator();
        Assert.True(validator.Validate("+79161234567").IsValid);
        // A number without the plus is also expected to pass, while 999 as the leading digits and
        // a too-short number are expected to fail.
        Assert.True(validator.Validate("12025550123").IsValid);
        Assert.False(validator.Validate("99912345678").IsValid);
        Assert.False(validator.Validate("+7916123").IsValid);
    }

    [Fact]
    public void CardNumberValidatorTakesTenCharacters()
    {
        var validator = new CardNumberValidator();
        Assert.True(validator.Validate("1234567890").IsValid);
        Assert.False(validator.Validate(null).IsValid);
        Assert.False(validator.Validate("12345678901").IsValid);
    }

    [Fact]
    public void ActionSelectPromocodeValidatorTakesThreeToThirtyCharacters()
    {
        var validator = new ActionSelectPromocodeValidator();
        Assert.True(validator.Validate("SUM\nMER\n").IsValid);
        Assert.False(validator.Validate("").IsValid);
        Assert.False(validator.Validate("ab").IsValid);
    }

    [Fact]
    public void BonusLinkValidatorTakesPremiumMtsLinkWithGuid()
    {
        var validator = new BonusLinkValidator();
        // A mixed-case host and a trailing newline are still expected to pass; another host or a
        // missing GUID are expected to fail.
        Assert.True(validator.Validate($"https://Premium.MTS.ru/bonus/{Guid}\n").IsValid);
        Assert.False(validator.Validate(null).IsValid);
        Assert.False(validator.Validate($"https://example.com/bonus/{Guid}").IsValid);
        Assert.False(validator.Validate("https://premium.mts.ru/bonus/").IsValid);
    }

    [Fact]
    public void CashbackBarcodeValidatorTakesGuidBeforeAmpersand()
    {
        var validator = new CashbackBarcodeValidator();
        // The expected shape is @, then a GUID, then &, then more text; a bare GUID or a non-GUID
        // after @ are expected to fail.
        Assert.True(validator.Validate($"@{Guid}&150").IsValid);
        Assert.False(validator.Validate("").IsValid);
        Assert.False(validator.Validate($"{Guid}").IsValid);
        Assert.False(validator.Validate("@not-a-guid&150").IsValid);
    }

    [Fact]
    public void QuickCheckinValidatorTakesSailPlayPrefixes()
    {
        var validator = new QuickCheckinValidator();
        Assert.True(validator.Validate("s_p:123").IsValid);
        // ы_зЖ is what the keys for s_p: produce under the Russian keyboard layout, and it is
        // expected to pass too.
        Assert.True(validator.Validate("ы_зЖ123").IsValid);
        Assert.False(validator.Validate(null).IsValid);
        Assert.False(validator.Validate("sp:123").IsValid);
    }

    [Fact]
    public void PromocodeValidatorTakesOnlyUnusedPromocodeFoundBySailPlay()
    {
        // Binding to port 0 lets the system pick a free port, which is read back and then released
        // for the HTTP stub.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var apiUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/api/v2/";
        listener.Stop();

        new SailPlayConfigLoader().Save(new SailPlayConfig { ApiUrl = apiUrl, Token = "token", StoreDepartmentId = 42 });
        var validator = new PromocodeValidator("+79161234567");

        // UserPhone has no plus because CheckPromocode strips it before sending user_phone, and
        // the stub compares the two exactly.
        using (new SailPlayApiServer(apiUrl,
            new Promocode { Number = "SUMMER2026", UserPhone = "79161234567" },
            new Promocode { Number = "SPRING2026", UserPhone = "79161234567", DateOfUse = DateTime.Today }))
        {
            Assert.True(validator.Validate("SUMMER2026").IsValid);
            Assert.False(validator.Validate("SPRING2026").IsValid);
            Assert.False(validator.Validate("NOSUCHCODE").IsValid);
            Assert.False(validator.Validate("ab").IsValid);
        }

        // Once the stub is closed the request cannot succeed, so even a known code is expected to
        // be invalid.
        Assert.False(validator.Validate("SUMMER2026").IsValid);
    }
}
