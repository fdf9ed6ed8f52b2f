/*
 * Holds the product's display names as compile-time constants: three Russian variants that differ
 * only in the first word's ending, plus an English name.
 */
namespace Constants
{
    public static class Names
    {
        public const string FullProductName = "Надстройка Outlook для Почты GALDELIX WorkSpace";
        public const string FullProductNameGc = "Надстройки Outlook для Почты GALDELIX WorkSpace";
        public const string FullProductNameAc = "Надстройку Outlook для Почты GALDELIX WorkSpace";

        public const string ProductName = @"GALDELIX WorkSpace Outlook Plugin";
    }
}
