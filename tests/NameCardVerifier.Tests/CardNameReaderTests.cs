/*
 * Checks that CardNameReader.Format names the card holder from the text on the front and back of
 * one card.
 */
using NameCardVerifier.Services;

namespace NameCardVerifier.Tests;

public class CardNameReaderTests
{
    /// <summary>
    /// The cases cover a Korean name with its English form in brackets, a spaced Korean name joined
    /// up, an English name alone, and no name at all, which gives an empty string.
    /// </summary>
    [Theory]
    [InlineData("젠베비오\n홍길동 과장\n운영지원처\n휴대폰 010-1234-5678", "zenbevio\nGildong Hong\nManager\nGeneral Services Division", "홍길동 (Gildong Hong)")]
    [InlineData("운영지원처\n홍 길 동\n전화 02-123-4567", "General Manager\nTel +82 2-123-4567", "홍길동")]
    [InlineData("전략기획처 처장\n이메일 a@b.example", "Cheolsu Kim, Division Manager", "Cheolsu Kim")]
    [InlineData("운영지원처 과장", "Supply & Demand Support Division", "")]
    public void FormatNamesTheCardHolder(string? front, string? back, string expected)
        => Assert.Equal(expected, CardNameReader.Format(front, back));
}
