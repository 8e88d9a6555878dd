/*
 * Two holders of compile-time string constants: one with key path parts, named for registry
 * access, and one with product identifiers and key parameters. Being const, each value is copied
 * into every assembly that reads it when that assembly is compiled, so a change needs those
 * assemblies rebuilt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FentaRen;

public class RegistryAccess
{
    public RegistryAccess() { }

    public const string SoftwareKey = @"Software";
    public const string CompanyName = "SuperEasy Software";
    public const string ApplicationName = "Audio Converter 2";
    public const string ProductVersionKey = "";
}

public class ProductParams
{
    public const string ProductName = "SuperEasy Audio Converter 2";
    public const string ProductID = "0113";
    public const string ProductKey = "PRODUCT_KEY_PLACEHOLDER";
    public const string ProductKeyVersion = "A";
    public const string ProductKeyID = "SAC2";
    public const string RandomString1 = "Microsoft";
    public const string RandomString2 = "Windows Phone7";
    public const string RandomString3 = "Steve Ballmer";
}
