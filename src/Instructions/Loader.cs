/*
 * Returns the Type object of the product instruction class without creating an instance.
 */
namespace Instructions
{
    using System;

    public static class Loader
    {
        public static Type Init()
        {
            return typeof(ProductInstruction);
        }
    }
}
