/*
 * Censors chat text by turning each given word into a case-insensitive whole-word regex and
 * replacing every match with as many asterisks as the word has characters; Filter applies the
 * patterns in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Diomedes.Shared.Data.Chat;

public class ChatFilter
{
    private List<CompiledFilter> _filters;

    public ChatFilter(IEnumerable<string> words)
    {
        _filters = words.Select(it => new CompiledFilter(
            new Regex($"\\b{Regex.Escape(it.ToLowerInvariant())}\\b", RegexOptions.IgnoreCase), // match at full words
            new string('*', it.Length))).ToList();
    }

    public string Filter(string input)
    {
        foreach (var (Regex, Replacement) in _filters)
            input = Regex.Replace(input, Replacement);
        return input;
    }

    private record struct CompiledFilter(Regex Regex, string Replacement);
}
