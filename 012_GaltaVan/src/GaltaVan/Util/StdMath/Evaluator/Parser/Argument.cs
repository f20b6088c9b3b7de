namespace GaltaVan.Util.StdMath.Evaluator.Parser {}
