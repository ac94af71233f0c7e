<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:Extension_30_01" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="30.01". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">30.01</xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <!-- Every model set gets an animation set of its own. -->
  <xsl:template match="/*/ProjectSubtree">
    <xsl:copy-of select="ext:TransformAnimationSetsAndModelSets(.)"/>
  </xsl:template>
</xsl:stylesheet>
