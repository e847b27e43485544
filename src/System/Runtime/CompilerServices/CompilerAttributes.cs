/*
 * Declares internal attribute types in framework namespaces, so the compiler and tooling can name
 * them when the target framework does not provide them. One marks assemblies whose access checks
 * should be ignored. The nullable pair stores the flag bytes the compiler attaches to annotated
 * members.
 */
using System;

// アクセスチェック無視用のコンパイラ向けスタブ（ランタイムには影響しない）
namespace System.Runtime.CompilerServices {
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute {
        /// <summary>
        /// The assembly name is not stored, because the attribute only has to exist on the
        /// assembly.
        /// </summary>
        public IgnoresAccessChecksToAttribute(string assemblyName) { }
    }
}

// コンパイラが埋め込む属性用
namespace Microsoft.CodeAnalysis {
    internal sealed class EmbeddedAttribute : System.Attribute { }
}

// C#8以降の?注釈
namespace System.Runtime.CompilerServices {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute {
        public readonly byte[] NullableFlags;
        /// <summary>
        /// A single flag is wrapped in a one-element array, so readers always find the flags in
        /// NullableFlags.
        /// </summary>
        public NullableAttribute(byte a) => NullableFlags = new byte[] { a };
        public NullableAttribute(byte[] a) => NullableFlags = a;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute {
        public readonly byte Flag;
        public NullableContextAttribute(byte a) => Flag = a;
    }
}
