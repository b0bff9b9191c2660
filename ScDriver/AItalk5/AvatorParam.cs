/*
 * Pairs the base avatar parameters with this driver's slider handles and a shared lock object.
 */
using System.Windows.Controls;
using RM.Friendly.WPFStandardControls;
using Codeer.Friendly.Dynamic;

namespace ScDriver.AItalk5
{
    /// <summary>
    /// アバターパラメータ設定UIに必要な情報を保持
    /// </summary>
    internal class AvatorParam : ScDriver.AvatorParam
    {
        /// <summary>
        /// Not initialized in the shown code, so it is null until assigned.
        /// </summary>
        public AvatorUIParam AvatorUI;

        /// <summary>
        /// このクラスへのアクセス時のロックオブジェクト
        /// </summary>
        public object LockObject = new object();
    }
}
