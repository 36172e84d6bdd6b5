namespace JetBrains.Annotations
{
    ///<summary>
    /// Specifies assertion type. If the assertion method argument satisifes the condition,
    /// then the execution continues. Otherwise, execution is assumed to be halted
    ///</summary>
    public enum AssertionConditionType
    {
        /// <summary>Marked parameter should be evaluated to true</summary>
        [PublicAPI] IS_TRUE = 0,
        
        /// <summary>Marked parameter should be evaluated to false</summary>
        [PublicAPI] IS_FALSE = 1,
        
        /// <summary>Marked parameter should be evaluated to null value</summary>
        [PublicAPI] IS_NULL = 2,
        
        /// <summary>Marked parameter should be evaluated to not null value</summary>
        [PublicAPI] IS_NOT_NULL = 3,
    }
}
