/*
 * Holds one link template with an optional label, and provides helpers that split a "link|regex"
 * template at the delimiter or join the two parts again. Two values are equal when both strings
 * match.
 */
using System;
using JetBrains.Annotations;

namespace NorveRel.Qualifier
{
  public struct QualifierLink : IEquatable<QualifierLink>
  {
    public const char URL_REGEX_DELIMITER = '|';
    
    public readonly string LinkTemplate;
    public readonly string LinkLabel;

    public QualifierLink(string linkTemplate, string linkLabel)
    {
      LinkTemplate = linkTemplate;
      LinkLabel    = linkLabel;
    }

    public static void SplitLinkRegex(string template, out string link, out string regexStr)
    {
      if(!string.IsNullOrWhiteSpace(template))
      {
        int pos = template.IndexOf(URL_REGEX_DELIMITER);
        // The string is split at the first delimiter, and only when text lies on both sides. "U|x"
        // gives "U" and "x", while "|x" stays whole with a null regex. Neither part is trimmed.
        if(pos > 0 && pos < template.Length-1)
        {
          link     = template.Substring(0, pos);
          regexStr = template.Substring(pos+1);
          return;
        }
      }
      
      link     = template;
      regexStr = null;
    }

    public static string CombineLinkRegex(string url, [CanBeNull] string regexStr)
    {
      // A null or whitespace-only regex gives back the bare url, which matches what splitting a
      // template without a regex part returns.
      if(string.IsNullOrWhiteSpace(regexStr))
      {
        return url;
      }
      
      return $"{url}{URL_REGEX_DELIMITER}{regexStr}";
    }

    public bool Equals(QualifierLink other)
    {
      return LinkTemplate == other.LinkTemplate && LinkLabel == other.LinkLabel;
    }

    public override bool Equals(object obj)
    {
      if(obj is QualifierLink link)
      {
        return Equals(link);
      }

      return false;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // The multiplication binds tighter than XOR, and unchecked lets the product wrap instead
        // of throwing.
        return (LinkTemplate != null ? LinkTemplate.GetHashCode() : 0) * 397 ^ (LinkLabel != null ? LinkLabel.GetHashCode() : 0);
      }
    }
  }
}
