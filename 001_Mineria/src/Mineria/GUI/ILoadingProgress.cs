/*
 * Float progress and target values, plus a call to finish loading.
 */
using UnityEngine;

namespace Mineria.GUI {

    public interface ILoadingProgress {
        float Progress {  get; set;  }

        float Target {  get; set;  }

        void FinishLoading();
    }

}
