namespace GaltaVan.Util.StdMath {
}
