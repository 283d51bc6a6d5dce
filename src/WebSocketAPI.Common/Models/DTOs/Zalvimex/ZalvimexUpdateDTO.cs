/*
 * Announces an available Zalvimex update, identified only by its Version string.
 */
using System;
using Tapper;

namespace WebSocketAPI.Common.Models.DTOs.Zalvimex;

[TranspilationSource]
public class ZalvimexUpdateDTO
{
    public string Version { get; set; } = null!;
}
