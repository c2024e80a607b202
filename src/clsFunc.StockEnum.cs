/*
 * Private stock states with explicit codes: available 0, outOfStock 1, runningOutOfStock 2.
 */
namespace zalbeVo {
	public partial class clsFunc {
		private enum stockEnum : int {
			
			available = 0,
			
			runningOutOfStock = 2,
			
			outOfStock = 1,
		}
	}
}
