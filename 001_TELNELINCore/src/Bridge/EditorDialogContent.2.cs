namespace TELNELIN.Core.Bridge;
