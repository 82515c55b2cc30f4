/* ThemeUtilities.js: the page includes it; the site needs no client script of its own here. */
