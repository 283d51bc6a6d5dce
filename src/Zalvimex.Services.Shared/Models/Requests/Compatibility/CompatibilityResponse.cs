/*
 * Compatibility answer: messages keyed by string, a link, and an Action string, with ErrorAction
 * and WarningAction as its named values.
 */
using System;
using System.Collections.Generic;

namespace Zalvimex.Services.Shared.Models.Requests.Compatibility;

public class CompatibilityResponse
{
    public const string ErrorAction = "Error";
    public const string WarningAction = "Warning";

    public Dictionary<string, string> Message { get; set; }
    public string MessageLink { get; set; }
    public string Action { get; set; }
}
