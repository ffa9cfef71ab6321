/*
 * Command code 7 request; its constructor turns off error display.
 */
using Mineria.Network;
using Mineria.Utils;
using fastJSON;
using SH.Model;

public sealed class ee : RequestBase<di, kg> {
    public ee() : base(7, StringTable.Get2(1990683459)) {
      this.SetShowErrors(false);
   }
}
