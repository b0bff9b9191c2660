namespace ScDriver.CeVioAi
{
    /// <summary>
    /// アバターのパラメータ
    /// </summary>
    /// <remarks>
    /// アバターのパラメータを扱うクラス
    /// </remarks>
    class AvatorParam : ScDriver.AvatorParam
    {
        #region フィールド

        #endregion

        #region コンストラクタ・デストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AvatorParam() : base()
        {
        }

        #endregion

        #region プロパティ

        #endregion

        #region メソッド

        #endregion
    }
}
