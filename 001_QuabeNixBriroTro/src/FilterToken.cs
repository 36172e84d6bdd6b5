/*
 * Pairs a string value with an integer index, both fixed when the token is constructed.
 */
namespace QuabeNix.BriroTro
{
    internal class FilterToken
    {
        #region Constructors

        public FilterToken(string value, int index)
        {
            Value = value;
            Index = index;
        }

        #endregion

        #region Public Properties

        public int Index { get; private set; }
        public string Value { get; private set; }

        #endregion
    }
}
