namespace S {
}
