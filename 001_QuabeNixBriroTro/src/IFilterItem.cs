/*
 * Declares a filter piece that offers SQL text plus a FilterToken conjunction.
 */
namespace QuabeNix.BriroTro
{
    interface IFilterItem
    {
        string ComputerSql { get; }
        FilterToken Conjunction { get; }
    }
}
