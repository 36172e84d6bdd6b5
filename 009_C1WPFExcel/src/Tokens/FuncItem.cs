/*
 * Describes how one worksheet function is called: its FuncItemType index, whether it is fixed, its
 * argument count, the parameter class of its return value and one parameter class per argument.
 * Constructors that take a single class repeat it for every argument, while those that take an
 * array store the array as given. Empty and Special build marker items, and IsEmpty and IsSpecial
 * test Index against UNKNOWN and SPECIAL.
 */
using System;

using C1.WPF.Excel.Functions;
namespace C1.WPF.Excel.Tokens
{
    internal struct FuncItem
    {
        public bool Fixed;
        public FuncItemType Index;
        public int ArgumentCount;
        public ParamClassType ReturnClass;
        public ParamClassType[] ParamClasses;
        public FuncItem(FuncItemType fi, string name, ParamClassType ret, int args, ParamClassType param) : this(fi, name, false, ret, args, param)
        {
        }
        /// <summary>
        /// A call that passes one ParamClassType binds to the overload above rather than this
        /// params form. Two or more classes, or an array, come here and are stored without being
        /// checked against args.
        /// </summary>
        public FuncItem(FuncItemType fi, string name, ParamClassType ret, int args, params ParamClassType[] pcs) : this(fi, name, false, ret, args, pcs)
        {
        }
        public FuncItem(FuncItemType fi, string name, bool fixedFunc, ParamClassType ret, int args, ParamClassType param)
        {
            Index = fi;
            Fixed = fixedFunc;
            ArgumentCount = args;
            ReturnClass = ret;
            ParamClasses = null;
            // A negative count is used by its magnitude for the array size, while ArgumentCount
            // keeps the sign; zero leaves ParamClasses null. For example, args -3 with class P
            // gives [P, P, P].
            if (args != 0)
            {
                int af = Math.Abs(args);
                ParamClasses = new ParamClassType[af];
                for (int i = 0; i < af; i++)
                {
                    ParamClasses[i] = param;
                }
            }
        }
        public FuncItem(FuncItemType fi, string name, bool fixedFunc, ParamClassType ret, int args, ParamClassType[] pcs)
        {
            Index = fi;
            Fixed = fixedFunc;
            ArgumentCount = args;
            ReturnClass = ret;
            ParamClasses = pcs;
        }

        /// <summary>
        /// Built with zero arguments, so ParamClasses is null and the fixed flag is set.
        /// </summary>
        public static FuncItem Empty
        {
            get
            {
                return new FuncItem((FuncItemType)(-1), null, true, 0, 0, 0);
            }
        }
        public static FuncItem Special
        {
            get
            {
                // With three arguments and a single class, this fills a three-entry ParamClasses
                // array.
                return new FuncItem((FuncItemType)(1), "SPECIAL", true, (ParamClassType)1, 3, (ParamClassType)1);
            }
        }

        public bool IsEmpty
        {
            get
            {
                return Index == FuncItemType.UNKNOWN;
            }
        }

        public bool IsSpecial
        {
            get
            {
                return Index == FuncItemType.SPECIAL;
            }
        }
    }
}
