// Stands in for the Strategy setting of the Ionic.Zlib GZipStream the game was built with:
// DotNetZip 1.16.0 (the package that serves Ionic.Zlib here) has it on DeflateStream only, so this
// sets it on the gzip stream's inner deflater, which reads it when the first bytes are written.
using System.Reflection;

namespace Ionic.Zlib
{
    public static class GZipStreamStrategy
    {
        private const BindingFlags Inner = BindingFlags.Instance | BindingFlags.NonPublic;
        private static readonly FieldInfo baseStream = typeof(GZipStream).GetField("_baseStream", Inner);

        extension(GZipStream stream)
        {
            public CompressionStrategy Strategy
            {
                get { return (CompressionStrategy)StrategyField.GetValue(baseStream.GetValue(stream)); }
                set { StrategyField.SetValue(baseStream.GetValue(stream), value); }
            }
        }

        private static FieldInfo StrategyField
        {
            get { return baseStream.FieldType.GetField("Strategy", Inner); }
        }
    }
}
