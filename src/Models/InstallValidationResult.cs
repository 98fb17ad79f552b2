using System;
using System.Collections.Generic;
using System.Linq;

namespace TorveVia.Toolkit.Models;

/// <summary>
/// Errors and warnings found before an install; only an error stops it.
/// </summary>
public sealed class InstallValidationResult
{
    private readonly List<string> errors = new();
    private readonly List<string> warnings = new();

    public bool IsValid => errors.Count == 0;

    public string Summary => string.Join(Environment.NewLine, errors.Concat(warnings));

    public void AddError(string message)
    {
        errors.Add(message);
    }

    public void AddWarning(string message)
    {
        warnings.Add(message);
    }
}
